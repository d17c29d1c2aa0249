/*
 * Holds one faction's combatants for a battle. Setup creates a CombatantInstance per
 * CharacterInstance, using role flags from the superteam and any saved status, and Teardown tears
 * the members down and gives the list back to CombatUtils. Between those calls, the class answers
 * id lookups, builds per-id dictionaries of cached data and health, and switches every member's
 * controller. It reports resignation either from a forced flag or from every member being dead or
 * recalled.
 */
using System.Collections.Generic;
using System.Text;

public class ArenaTeamInstance {
    public ArenaTeamInstance() {
    }

    public List<CombatantInstance> TeamMembers {
        get {
            return _teamMembers;
        }
    }

    /// <summary>
    /// True when forced, when there is no member list, or when no member is both alive and not
    /// recalled. An empty team counts as resigned; a team with one living, unrecalled member does
    /// not.
    /// </summary>
    public bool HasResigned {
        get {
            bool resigned = true;
            if(_forceResign == false && _teamMembers != null) {
                for(int i = 0, l = _teamMembers.Count; i < l; ++i) {
                    CombatantInstance c = _teamMembers[i];
                    if(!c.IsDead && !c.IsRecalled) {
                        resigned = false;
                        break;
                    }
                }
            }
            return resigned;
        }
    }

    /// <summary>
    /// Linear search by Id that returns the first match, or null.
    /// </summary>
    public CombatantInstance GetRPGCombatantByID(string id) {
        for(int i = 0, l = _teamMembers.Count; i < l; ++i) {
            CombatantInstance c = _teamMembers[i];
            if(c.Id == id) {
                return c;
            }
        }
        return null;
    }

    public int MemberCount {
        get {
            return _teamMembers.Count;
        }
    }

    public int FactionID {
        get {
            return _factionID;
        }
    }

    /// <summary>
    /// The member list comes from CombatUtils.GetCombatantList and is handed back in Teardown, so
    /// Setup and Teardown must be paired. Setup also clears any earlier forced resign.
    /// </summary>
    public void Setup(GlobalConfigManager globalConfig, SuperteamInstance superteam, List<CharacterInstance> members, int factionID, CharacterControllerType controllerType, Dictionary<string, CharacterStatusData> characterStatusData) {
        _forceResign = false;
        _factionID = factionID;
        _teamMembers = CombatUtils.GetCombatantList();
        CreateTeamMemberList(globalConfig, superteam, members, factionID, controllerType, characterStatusData);
    }

    /// <summary>
    /// Members are torn down before the list is handed back and the reference dropped, so members
    /// and counts can't be read afterwards.
    /// </summary>
    public void Teardown() {
        TeardownMembers();
        CombatUtils.PutCombatantList(_teamMembers);
        _teamMembers = null;
    }

    private void TeardownMembers() {
        for(int i = 0, l = _teamMembers.Count; i < l; ++i) {
            CombatantInstance c = _teamMembers[i];
            c.Teardown();
        }
    }

    /// <summary>
    /// Keyed by combatant Id. Add throws if two members share an Id, and GetTeamHealth does the
    /// same.
    /// </summary>
    public Dictionary<string, CharacterInstance.CachedData> GetCharacterInstanceCachedDataDictionary() {
        var cda = new Dictionary<string, CharacterInstance.CachedData>();
        for(int i = 0, l = _teamMembers.Count; i < l; ++i) {
            CombatantInstance c = _teamMembers[i];
            string id = c.Id;
            CharacterInstance.CachedData data = c.CharInstCache;
            cda.Add(id, data);
        }
        return cda;
    }

    public List<string> GetCharacterIDList() {
        var cdl = new List<string>();
        for(int i = 0, l = _teamMembers.Count; i < l; ++i) {
            CombatantInstance c = _teamMembers[i];
            string id = c.Id;
            cdl.Add(id);
        }
        return cdl;
    }

    public Dictionary<string, int> GetTeamHealth() {
        var pdh = new Dictionary<string, int>();
        for(int i = 0, l = _teamMembers.Count; i < l; ++i) {
            CombatantInstance c = _teamMembers[i];
            string id = c.Id;
            int health = c.CurrentHealth;
            pdh.Add(id, health);
        }
        return pdh;
    }

    /// <summary>
    /// statusData stays null when no dictionary is given or the dictionary has no entry for the
    /// character. It is passed to CombatantInstance.Setup as is, together with the global speed
    /// threshold.
    /// </summary>
    private void CreateTeamMemberList(GlobalConfigManager globalConfig, SuperteamInstance superteam, List<CharacterInstance> members, int factionID, CharacterControllerType controllerType, Dictionary<string, CharacterStatusData> characterStatusData) {
        for(int i = 0, l = members.Count; i < l; ++i) {
            CharacterInstance data = members[i];
            CharacterStatusData statusData = null;
            if(characterStatusData != null) {
                characterStatusData.TryGetValue(data.ID, out statusData);
            }
            SuperteamInstance.SuperteamMemberRole roleFlags = superteam.GetRoleFlags(data.ID, globalConfig.slotSignificanceTeamLeader);

            CombatantInstance combatant = new CombatantInstance();
            combatant.Setup(data, factionID, controllerType, roleFlags, globalConfig.speedThreshold, statusData);
            _teamMembers.Add(combatant);
        }
    }

    public void SetController(CharacterControllerType controllerType) {
        for(int i = 0, l = _teamMembers.Count; i < l; ++i) {
            CombatantInstance c = _teamMembers[i];
            c.SetController(controllerType);
        }
    }

    /// <summary>
    /// Stays set until the next Setup; until then, HasResigned reports true regardless of the
    /// members.
    /// </summary>
    public void ForceResign() {
        _forceResign = true;
    }

    /// <summary>
    /// Joins every member's ToString into one summary along with resignation, member count and
    /// faction.
    /// </summary>
    public override string ToString() {
        StringBuilder sb = new StringBuilder();
        foreach(CombatantInstance t in this.TeamMembers) {
            sb.Append(t.ToString());
        }
        return string.Format("[ArenaTeamInstance: TeamMembers={0}, HasResigned={1}, MemberCount={2}, FactionID={3}]", sb.ToString(), this.HasResigned, _teamMembers != null ? this.MemberCount : 0, this.FactionID);
    }

    private List<CombatantInstance> _teamMembers;
    private bool _forceResign;
    private int _factionID;
}
