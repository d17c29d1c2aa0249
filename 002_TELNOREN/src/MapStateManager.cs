/*
 * Tracks a player's progress on campaign maps from server payloads and answers questions about
 * battles, nodes and whole maps against two snapshots: the current state and the state before the
 * latest change. Load and LoadPveNodeData take JSON from the server and roll the current data into
 * the previous copies. MarkMapStateRead makes the previous copies equal to the current ones. Many
 * queries have a "Previous" or "Was" twin that reads the older snapshot, so callers can compare
 * the two. Node queries take a MapPrototype and combine per-battle completion counts with the
 * map's node and dependency tables into Locked, Available, Complete or FullyComplete states.
 */
using System;
using System.Collections.Generic;

public class MapStateManager
{
  public static readonly int MaxBattleRating = 3;
  
  /// <summary>
  /// When true, GetNodeState reports every node as Available, even nodes that are complete.
  /// GetPreviousNodeState does not read this flag, so previous states stay as earned.
  /// </summary>
  public bool ForceUnlockAll { get; set; }
  
  /// <summary>
  /// Completion counts keyed by battle id. Current is what the queries read and previous is the
  /// older snapshot for the Was/Previous queries. Server holds the raw values of the latest Load,
  /// which are copied into current only when they differ from it.
  /// </summary>
  private Dictionary<string, int> _currentMapState;
  private Dictionary<string, int> _previousMapState;
  private Dictionary<string, int> _serverMapState;
  /// <summary>
  /// Expiration values from the latest Load. They are replaced on every Load whether or not the map
  /// state changed, and are exposed only through ForeachMapStateExpiration.
  /// </summary>
  private Dictionary<string, long> _serverMapStateExpirations;
  /// <summary>
  /// Battle ratings keyed by battle id, kept with the same current/previous/server scheme as the
  /// completion counts.
  /// </summary>
  private Dictionary<string, int> _currentRatingBattles;
  private Dictionary<string, int> _previousRatingBattles;
  private Dictionary<string, int> _serverMapRating;

  /// <summary>
  /// Battle ids from LoadPveNodeData. IsRewardCollected and WasRewardCollected look up a node's
  /// last battle in these lists.
  /// </summary>
  private List<string> _currentPveNodeState;
  private List<string> _previousPveNodeState;
  
  public MapStateManager()
  {
    ForceUnlockAll = false;

    _currentMapState = new Dictionary<string, int>();
    _previousMapState = new Dictionary<string, int>();
    _serverMapState = new Dictionary<string, int>();
    _serverMapStateExpirations = new Dictionary<string, long>();
    _currentPveNodeState = new List<string>();
    _previousPveNodeState = new List<string>();
    _currentRatingBattles = new Dictionary<string, int>();
    _previousRatingBattles = new Dictionary<string, int>();
    _serverMapRating = new Dictionary<string, int>();
  }
  
  /// <summary>
  /// Reads the MapState, Expiration and BattleRating objects of a non-null payload; a null payload
  /// leaves all state untouched.
  /// </summary>
  public void Load(Json.Value v)
  {
    if (!v.IsNull)
    {
      // Clearing first matters because Dictionary.Add throws on a key already present, so without
      // it a second Load would fail on the keys of the first.
      _serverMapState.Clear();
      v["MapState"].ForeachObject((key, value) =>
        {
          _serverMapState.Add(key, value.AsInt);
        });
      _serverMapStateExpirations.Clear();
      v["Expiration"].ForeachObject((key, value) =>
        {
          _serverMapStateExpirations.Add(key, value.AsLong);
        });
      
      // Current is replaced only when the server differs from it, or when no previous snapshot
      // exists yet. Before replacing, current is copied into previous unless the two already
      // match, so previous holds the state before the latest change. Example: previous S0, current
      // S1 and server S2 give previous S1 and current S2. If MarkMapStateRead had already made
      // previous S1, the copy is skipped and the result is the same.
      if (HasMapStateChangeFromServer(_currentMapState, _serverMapState) || _previousMapState.Count == 0)
      {
        // On the very first Load, previous and current are both empty, so this copy is skipped and
        // every battle in the payload reads as changed. A later identical Load still enters the
        // outer block through the empty-previous check and then copies current into previous here.
        if (HasMapStateChangeFromServer(_previousMapState, _currentMapState))
        {
          _previousMapState.Clear();
          
          foreach (KeyValuePair<string, int> state in _currentMapState)
          {
            _previousMapState.Add(state.Key, state.Value);
          }
        }
        
        _currentMapState.Clear();
          
        foreach (KeyValuePair<string, int> state in _serverMapState)
        {
          _currentMapState.Add(state.Key, state.Value);
        }
      }
      
      _serverMapRating.Clear();
      v["BattleRating"].ForeachObject((key, value) => 
        {
          _serverMapRating.Add(key, value.AsInt);
        });

      // Same roll-forward as for the map state, applied to ratings with their own previous
      // snapshot, so one can change without the other.
      if (HasMapStateChangeFromServer(_currentRatingBattles, _serverMapRating) || _previousRatingBattles.Count == 0)
      {
        if (HasMapStateChangeFromServer(_previousRatingBattles, _currentRatingBattles))
        {
          _previousRatingBattles.Clear();

          foreach (var rating in _currentRatingBattles)
          {
            _previousRatingBattles.Add(rating.Key, rating.Value);
          }
        }

        _currentRatingBattles.Clear();

        foreach (var rating in _serverMapRating)
        {
          _currentRatingBattles.Add(rating.Key, rating.Value);
        }
      }
    }
  }

  /// <summary>
  /// Shifts the current list of battle ids into previous and refills current from a JSON array of
  /// strings. A non-null value that is not an array leaves current empty, and a null value changes
  /// nothing.
  /// </summary>
  public void LoadPveNodeData(Json.Value v)
  {
    if(!v.IsNull)
    {
      _previousPveNodeState.Clear();
      // A new list is built as a copy, so clearing and refilling current below leaves the previous
      // snapshot intact.
      _previousPveNodeState = new List<string>(_currentPveNodeState);
      _currentPveNodeState.Clear();

      if (!v.IsNull && v.IsArray)
      {
        v.ForeachArray((i, data) => {_currentPveNodeState.Add(data.AsString);});
      }
      
    }
  }

  /// <summary>
  /// Empties and drops the map-state and rating dictionaries. Afterwards any method that reads them
  /// throws NullReferenceException, except ForeachMapStateExpiration, which returns early on null.
  /// </summary>
  public void Teardown()
  {
    _currentMapState.Clear();
    _currentMapState = null;
    
    _previousMapState.Clear();
    _previousMapState = null;

    _serverMapState.Clear();
    _serverMapState = null;

    _serverMapStateExpirations.Clear();
    _serverMapStateExpirations = null;
    
    _currentRatingBattles.Clear();
    _currentRatingBattles = null;
    
    _previousRatingBattles.Clear();
    _previousRatingBattles = null;
    
    _serverMapRating.Clear();
    _serverMapRating = null;
  }
  
  /// <summary>
  /// Invokes the callback for each expiration from the latest Load, in dictionary order. Nothing is
  /// called when none were loaded or after Teardown.
  /// </summary>
  public void ForeachMapStateExpiration(Action<string, long> iter)
  {
    if (_serverMapStateExpirations == null || _serverMapStateExpirations.Count == 0)
    {
      return;
    }

    var enumer = _serverMapStateExpirations.GetEnumerator();
    while (enumer.MoveNext())
    {
      iter(enumer.Current.Key, enumer.Current.Value);
    }
  }
  
  /// <summary>
  /// Passes each current battle id and completion count to the callback; ForearchPreviousMapState
  /// below does the same for the previous snapshot.
  /// </summary>
  public void ForearchMapState(Action<string, int> iter)
  {
    foreach (KeyValuePair<string, int> state in _currentMapState)
    {
      iter(state.Key, state.Value);
    }
  }
  
  public void ForearchPreviousMapState(Action<string, int> iter)
  {
    foreach (KeyValuePair<string, int> state in _previousMapState) 
    {
      iter(state.Key, state.Value);
    }
  }
  
  /// <summary>
  /// Clears the caller's dictionary, which must not be null, then fills it with each battle whose
  /// current count is new or differs from previous, and returns whether any were found. Battles
  /// present only in previous are not reported. Example: previous {a:1} and current {a:2, b:1}
  /// yield {a:2, b:1} and true.
  /// </summary>
  public bool HasMapStateChanged(ref Dictionary<string, int> stateDiff)
  {
    stateDiff.Clear();
    
    foreach (KeyValuePair<string, int> state in _currentMapState)
    {
      int numComplete = -1;
      bool valueFound = _previousMapState.TryGetValue(state.Key, out numComplete);
      bool stateDiffers = (valueFound && numComplete != state.Value) || !valueFound;
      
      if (stateDiffers)
      {
        stateDiff.Add(state.Key, state.Value);
      }
    }
    
    return stateDiff.Count > 0;
  }
  
  /// <summary>
  /// Makes previous equal to current for both completion counts and ratings, so afterwards
  /// HasMapStateChanged returns false and the map-state and rating queries of both snapshots agree
  /// until the next Load. The PvE node lists are not touched.
  /// </summary>
  public void MarkMapStateRead()
  {
    _previousMapState.Clear();
    
    foreach (KeyValuePair<string, int> state in _currentMapState)
    {
      _previousMapState.Add(state.Key, state.Value);
    }
    
    _previousRatingBattles.Clear();
    
    foreach (var rating in _currentRatingBattles)
    {
      _previousRatingBattles.Add(rating.Key, rating.Value);
    }
  }
  
  /// <summary>
  /// Returns true when the two dictionaries differ. With equal counts, finding every server key in
  /// local with the same value proves they hold identical entries. Example: local {a:1, b:0} and
  /// server {a:1, b:1} differ at b, so the result is true.
  /// </summary>
  private bool HasMapStateChangeFromServer(Dictionary<string, int> localState, Dictionary<string, int> serverState)
  {
    // A count mismatch already proves a difference and spares the key loop.
    if (localState.Count != serverState.Count)
    {
      return true;
    }
    
    foreach (KeyValuePair<string, int> state in serverState)
    {
      int numComplete = -1;
      bool valueFound = localState.TryGetValue(state.Key, out numComplete);
      bool stateDiffers = (valueFound && numComplete != state.Value) || !valueFound;
      
      if (stateDiffers)
      {
        return true;
      }
    }
    
    return false;
  }
  
  /// <summary>
  /// Counts distinct battles completed at least once, not attempts: {a:3, b:0, c:1} gives 2.
  /// IsNodeAvailable compares this against a dependency's BattlesRequired.
  /// </summary>
  public int GetTotalBattles()
  {
    int totalBattles = 0;
    Dictionary<string, int>.ValueCollection battles = _currentMapState.Values;
    foreach (int numComplete in battles)
    {
      totalBattles += numComplete > 0 ? 1 : 0;
    }   
    return totalBattles;
  }
  
  /// <summary>
  /// Same count as GetTotalBattles over the previous snapshot; WasNodeAvailable compares it against
  /// BattlesRequired.
  /// </summary>
  public int GetPreviousTotalBattles()
  {
    int totalBattles = 0;
    Dictionary<string, int>.ValueCollection battles = _previousMapState.Values;
    foreach (int numComplete in battles)
    {
      totalBattles += numComplete > 0 ? 1 : 0;
    }   
    return totalBattles;
  }

  /// <summary>
  /// True only when the battle is present with a count above zero, so an unknown id is not
  /// complete.
  /// </summary>
  public bool IsBattleComplete(string battleId)
  {
    int numComplete;
    bool ret = _currentMapState.TryGetValue(battleId, out numComplete);
    return ret && numComplete > 0;
  }
  
  public bool WasBattleComplete(string battleId)
  {
    int numComplete;
    bool ret = _previousMapState.TryGetValue(battleId, out numComplete);
    return ret && numComplete > 0;
  }
  
  /// <summary>
  /// Returns the raw completion count, or 0 for a battle the server never sent.
  /// </summary>
  public int GetNumBattlesCompleted(string battleId)
  {
    int numComplete;
    bool ret = _currentMapState.TryGetValue(battleId, out numComplete);
    return ret ? numComplete : 0;
  }
  
  public int GetPreviousNumBattlesCompleted(string battleId)
  {
    int numComplete;
    bool ret = _previousMapState.TryGetValue(battleId, out numComplete);
    return ret ? numComplete : 0;
  }

  public int GetRatingForBattle(string battleId)
  {
    int rating;
    bool ret = _currentRatingBattles.TryGetValue(battleId, out rating);
    return ret ? rating : 0;
  }

  public int GetPreviousRatingForBattle(string battleId)
  {
    int rating;
    bool ret = _previousRatingBattles.TryGetValue(battleId, out rating);
    return ret ? rating : 0;
  }

  /// <summary>
  /// Counts completed battles on the node only when the node itself has the given type; a node of
  /// another type or a missing node yields 0.
  /// </summary>
  public int GetNumBattlesCompleteOnNode(MapPrototype map, string nodeId, MapNodeType type)
  {
    int numCompleted = 0;
    
    MapNode node;
    bool isValid = map.Nodes.TryGetValue(nodeId, out node);
    if (isValid)
    {
      foreach (string battleId in node.Battles)
      {
        numCompleted += node.Type == type && IsBattleComplete(battleId) ? 1 : 0;
      }
    }
    
    return numCompleted;
  }
  
  public int GetNumBattlesCompleteOnNode(MapPrototype map, string nodeId) 
  {
    int numCompleted = 0; 
    
    MapNode node;
    bool isValid = map.Nodes.TryGetValue(nodeId, out node);
    if (isValid)
    {
      foreach (string battleId in node.Battles)
      {
        numCompleted += IsBattleComplete(battleId) ? 1 : 0;
      }
    }
    
    return numCompleted;
  }

  /// <summary>
  /// Reads the rating of the node's first battle. A missing node, a node with no battles or an
  /// unrated battle gives 0.
  /// </summary>
  public int GetRatingForFirstBattleOnNode(MapPrototype map, string nodeId)
  {
    int rating = 0;
    MapNode node;
    bool isValid = map.Nodes.TryGetValue(nodeId, out node);

    if (isValid && node.Battles.Length > 0)
    {
      rating = GetRatingForBattle(node.Battles[0]);
    }

    return rating;
  }

  public int GetPreviousRatingForFirstBattleOnNode(MapPrototype map, string nodeId)
  {
    int rating = 0;
    MapNode node;
    bool isValid = map.Nodes.TryGetValue(nodeId, out node);

    if (isValid && node.Battles.Length > 0)
    {
      rating = GetPreviousRatingForBattle(node.Battles[0]);
    }

    return rating;
  }

  /// <summary>
  /// Sums raw completion counts rather than completed battles, so a node with battles {a:3, b:1}
  /// gives 4 where GetNumBattlesCompleteOnNode gives 2.
  /// </summary>
  public int GetTotalNumBattlesCompleteOnNode(MapPrototype map, string nodeId)
  {
    int numSuccessfulAttempts = 0;
    
    MapNode node;
    bool isValid = map.Nodes.TryGetValue(nodeId, out node);
    if (isValid)
    {
      foreach (string battleId in node.Battles)
      {
        numSuccessfulAttempts += GetNumBattlesCompleted(battleId);
      }
    }
    
    return numSuccessfulAttempts;
  }
  
  public int GetPreviousTotalNumBattlesCompleteOnNode(MapPrototype map, string nodeId)
  {
    int numSuccessfulAttempts = 0;
    
    MapNode node;
    bool isValid = map.Nodes.TryGetValue(nodeId, out node);
    if (isValid)
    {
      foreach (string battleId in node.Battles) 
      {
        numSuccessfulAttempts += GetPreviousNumBattlesCompleted(battleId);
      }
    }
    
    return numSuccessfulAttempts;
  }
  
  public int GetPreviousNumBattlesCompleteOnNode(MapPrototype map, string nodeId, MapNodeType type)
  {
    int numCompleted = 0;
    
    MapNode node;
    bool isValid = map.Nodes.TryGetValue(nodeId, out node);
    if (isValid)
    {
      foreach (string battleId in node.Battles)
      {
        numCompleted += node.Type == type && WasBattleComplete(battleId) ? 1 : 0;
      }
    }
    
    return numCompleted;
  }
  
  public int GetPreviousNumBattlesCompleteOnNode(MapPrototype map, string nodeId) 
  {
    int numCompleted = 0; 
    
    MapNode node;
    bool isValid = map.Nodes.TryGetValue(nodeId, out node);
    if (isValid)
    {
      foreach (string battleId in node.Battles)
      {
        numCompleted += WasBattleComplete(battleId) ? 1 : 0;
      }
    }
    
    return numCompleted;
  }
  
  /// <summary>
  /// battleIndex must be a valid index into the node's battle array, or the array access throws; a
  /// missing node gives 0.
  /// </summary>
  public int GetTotalNumBattlesCompleteOnNodeForBattle(MapPrototype map, string nodeId, int battleIndex) {
    int numSuccessfulAttempts = 0;

    MapNode node;
    bool isValid = map.Nodes.TryGetValue(nodeId, out node);
    if (isValid)
    {
      string battleId = node.Battles[battleIndex];
      numSuccessfulAttempts += GetNumBattlesCompleted(battleId);
    }
	
    return numSuccessfulAttempts;
  }
  
  public int GetPreviousTotalNumBattlesCompleteOnNodeForBattle(MapPrototype map, string nodeId, int battleIndex)
  {
    int numSuccessfulAttempts = 0;

    MapNode node;
    bool isValid = map.Nodes.TryGetValue(nodeId, out node);
    if (isValid)
    {
      string battleId = node.Battles[battleIndex];
      numSuccessfulAttempts += GetPreviousNumBattlesCompleted(battleId);
    }
	
    return numSuccessfulAttempts;
  }
  
  /// <summary>
  /// Returns a new dictionary with every battle on the node, including those with count 0. An
  /// unknown node gives an empty dictionary.
  /// </summary>
  public Dictionary<string, int> GetBattlesCompleteOnNode(MapPrototype map, string nodeId) 
  {
    Dictionary<string, int> completedBattle = new Dictionary<string, int>();
    
    MapNode node;
    bool isValid = map.Nodes.TryGetValue(nodeId, out node);
    if (isValid)
    {
      foreach (string battleId in node.Battles)
      {
        completedBattle[battleId] = GetNumBattlesCompleted(battleId);
      }
    }
    
    return completedBattle;
  }

  public Dictionary<string, int> GetRatingForBattlesOnNode(MapPrototype map, string nodeId)
  {
    Dictionary<string, int> battleRatings = new Dictionary<string, int>();

    MapNode node;
    bool isValue = map.Nodes.TryGetValue(nodeId, out node);

    if (isValue)
    {
      foreach (string battleId in node.Battles)
      {
        battleRatings[battleId] = GetRatingForBattle(battleId);
      }
    }

    return battleRatings;

  }

  public Dictionary<string, int> GetPreviousBattlesCompleteOnNode(MapPrototype map, string nodeId) 
  {
    Dictionary<string, int> completedBattle = new Dictionary<string, int>();
    
    MapNode node;
    bool isValid = map.Nodes.TryGetValue(nodeId, out node);
    if (isValid)
    {
      foreach (string battleId in node.Battles) 
      {
        completedBattle[battleId] = GetPreviousNumBattlesCompleted(battleId);
      }
    }
    
    return completedBattle;
  }

  public Dictionary<string, int> GetPreviousRatingForBattlesOnNode(MapPrototype map, string nodeId)
  {
    Dictionary<string, int> battleRatings = new Dictionary<string, int>();

    MapNode node;
    bool isValue = map.Nodes.TryGetValue(nodeId, out node);

    if (isValue)
    {
      foreach (string battleId in node.Battles)
      {
        battleRatings[battleId] = GetPreviousRatingForBattle(battleId);
      }
    }

    return battleRatings;

  }
  
  /// <summary>
  /// Number of battles the node defines, or 0 when the node is not on the map.
  /// </summary>
  public int GetNumBattlesOnNode(MapPrototype map, string nodeId)
  {
    int numBattles = 0;
    
    MapNode node;
    bool isValid = map.Nodes.TryGetValue(nodeId, out node);
    if (isValid)
    {
      numBattles = node.Battles.Length;
    }
    
    return numBattles;
  }
  
  /// <summary>
  /// A node can be available only when it has an entry in map.Dependencies. With an empty
  /// dependency list it always is. Otherwise enough dependency nodes must have at least one
  /// completed battle, and the map-wide count of completed battles must reach BattlesRequired. A
  /// node with no entry is never available.
  /// </summary>
  public bool IsNodeAvailable(MapPrototype map, string nodeId)
  {
    bool isAvailable = false;
    
    MapNodeDependency dependency;
    bool isValid = map.Dependencies.TryGetValue(nodeId, out dependency);
    if (isValid)
    {
      int totalNumBattlesComplete = GetTotalBattles();
      
      string[] dependencies = dependency.Dependencies;
      if (dependencies.Length == 0)
      {
        isAvailable = true;
      }
      else 
      {
        bool allRequired = dependency.AllRequired;
        int battlesRequired = dependency.BattlesRequired;
        
        int numDepLocked = 0;
        // All dependencies are needed when AllRequired is set, otherwise any one. Example: three
        // dependencies, AllRequired false and BattlesRequired 4. With two dependencies complete
        // and 5 battles done, 2 >= 1 and 5 >= 4, so the node is available.
        int depLockedAmount = allRequired ? dependencies.Length : 1;
        foreach (string dep in dependencies)
        {
          bool depComplete = IsNodeComplete(map, dep);
          numDepLocked += (depComplete ? 1 : 0);
        }
        isAvailable = numDepLocked >= depLockedAmount && totalNumBattlesComplete >= battlesRequired;
      }
    }
    
    return isAvailable;
  }
  
  /// <summary>
  /// The dependency checks use previous state, and the battle count comes from previous state
  /// through GetPreviousTotalBattles.
  /// </summary>
  public bool WasNodeAvailable(MapPrototype map, string nodeId)
  {
    bool isAvailable = false;
    
    MapNodeDependency dependency;
    bool isValid = map.Dependencies.TryGetValue(nodeId, out dependency);
    if (isValid)
    {
      int totalNumBattlesComplete = GetPreviousTotalBattles();
      
      string[] dependencies = dependency.Dependencies;
      if (dependencies.Length == 0)
      {
        isAvailable = true;
      }
      else 
      {
        bool allRequired = dependency.AllRequired;
        int battlesRequired = dependency.BattlesRequired;
        
        int numDepLocked = 0;
        int depLockedAmount = allRequired ? dependencies.Length : 1;
        foreach (string dep in dependencies)
        {
          bool depComplete = WasNodeComplete(map, dep);
          numDepLocked += (depComplete ? 1 : 0);
        }
        isAvailable = numDepLocked >= depLockedAmount && totalNumBattlesComplete >= battlesRequired;
      }
    }
    
    return isAvailable;
  }
  
  /// <summary>
  /// A node is hidden only when it is Locked and has at least one dependency, and all of those
  /// dependencies are Locked as well. One dependency that is not Locked makes the node visible
  /// while it is still Locked. Nodes without a dependency entry, or with an empty list, stay
  /// visible, and under ForceUnlockAll no node is Locked.
  /// </summary>
  public bool IsNodeVisible(MapPrototype map, string nodeId)
  {
    bool isVisible = true;
    if (GetNodeState(map, nodeId) == MapNodeState.Locked)
    {
        MapNodeDependency dependency;
        bool isValid = map.Dependencies.TryGetValue(nodeId, out dependency);
        if (isValid)
        {
          string[] dependencies = dependency.Dependencies;
          if (dependencies.Length > 0)
          {
            int treatAsLockedNum = 0;
            foreach (string dep in dependencies) {
              treatAsLockedNum += GetNodeState(map, dep) == MapNodeState.Locked ? 1 : 0;
            }
            isVisible = treatAsLockedNum != dependencies.Length;
          }
        }
    }
    
    return isVisible;
  }

  // This function will return a list of node IDs that should be visible 
  // within this checkpoint based on the players progress
  public List<string> GetVisibleNodesInCheckpoint(MapPrototype map)
  {
    // Builds a tree with MapTreeNode.CreateFromMap and walks it from its root. The walk adds only
    // the root's descendants, not the root itself.
    MapTreeNode rootNode = MapTreeNode.CreateFromMap(map);
    List<string> visibleNodes = new List<string>(); 

    FindVisibleNodesInCheckpoint(map, rootNode, visibleNodes);

    // Grab the root nodes (nodes without any dependencies)
    foreach (var kvp in map.Dependencies)
    {
      MapNodeDependency dependency = kvp.Value;
      if (dependency.Dependencies == null || dependency.Dependencies.Length == 0)
        visibleNodes.Add(kvp.Key);
    }

    return visibleNodes;
  }

  // We're going to recursively traverse our map, looking for the visible nodes, processing horizontaly first
  // before going to the next checkpoint on the map.
  private void FindVisibleNodesInCheckpoint(MapPrototype map, MapTreeNode currentNode, List<string> visibleNodes)
  {
    // process nodes horiztonally 
    for (int i = 0, iend = currentNode.childNodes.Count; i < iend; i++)
    {
      // Indexing map.Nodes throws if the tree holds a node id the map does not define.
      MapTreeNode node = currentNode.childNodes[i];
      MapNode currMapNode = map.Nodes[node.nodeId];

      if (!currMapNode.Hidden)
      {
        // Hidden nodes are never added, yet the walk below still descends into their children.
        visibleNodes.Add(node.nodeId);
        // Once we hit a mini boss that isn't cleared return since we don't want to increment
        // to the next checkpoint until the player has cleared this mini boss
        MapNodeState nodeState = GetNodeState(map, node.nodeId);

        // The break skips this node's own subtree and every sibling after it, so nothing beyond an
        // uncleared mini boss is listed. A mini boss that is Complete or FullyComplete lets the
        // walk continue. Under ForceUnlockAll every node reads Available, so the walk stops at
        // each mini boss.
        if (currMapNode.MiniBoss && nodeState != MapNodeState.Complete && nodeState != MapNodeState.FullyComplete)
          break;
      }

      // process the branches after going through current node
      FindVisibleNodesInCheckpoint(map, node, visibleNodes);
    }

  }
  
  /// <summary>
  /// The node's own lock check and its dependencies both use previous state.
  /// </summary>
  public bool WasNodeVisible(MapPrototype map, string nodeId)
  {
    bool isVisible = true;
    if (GetPreviousNodeState(map, nodeId) == MapNodeState.Locked)
    {
        MapNodeDependency dependency;
        bool isValid = map.Dependencies.TryGetValue(nodeId, out dependency);
        if (isValid)
        {
          string[] dependencies = dependency.Dependencies;
          if (dependencies.Length > 0)
          {
            int treatAsLockedNum = 0;
            foreach (string dep in dependencies) {
              treatAsLockedNum += GetPreviousNodeState(map, dep) == MapNodeState.Locked ? 1 : 0;
            }
            isVisible = treatAsLockedNum != dependencies.Length;
          }
        }
    }
    
    return isVisible;
  }

  /// <summary>
  /// Complete means at least one battle on the node has been won in the current snapshot; a missing
  /// node is never complete.
  /// </summary>
  public bool IsNodeComplete(MapPrototype map, string nodeId)
  {
    int numBattlesComplete = GetNumBattlesCompleteOnNode(map, nodeId);
    return numBattlesComplete > 0;
  }
  
  public bool WasNodeComplete(MapPrototype map, string nodeId) 
  {
    int numBattlesComplete = GetPreviousNumBattlesCompleteOnNode(map, nodeId);
    return numBattlesComplete > 0;
  }
  
  /// <summary>
  /// True when every battle on the node is complete. A node with no battles, or one missing from
  /// the map, gives 0 == 0 and so counts as fully complete. GetNodeState checks IsNodeComplete
  /// first and never reaches this check for such nodes.
  /// </summary>
  public bool IsNodeFullyComplete(MapPrototype map, string nodeId)
  {
    int numBattles = GetNumBattlesOnNode(map, nodeId);
	int numBattlesComplete = GetNumBattlesCompleteOnNode(map, nodeId);
    return numBattlesComplete == numBattles;
  }

  public bool WasRewardCollected(MapPrototype map, string nodeId)
  {
    string battleId = string.Empty;

    MapNode node;
    bool isValid = map.Nodes.TryGetValue(nodeId, out node);

    if(isValid)
    {
      battleId = node.Battles[node.Battles.Length - 1];
    }

    return _previousPveNodeState.Contains(battleId);
  }

  /// <summary>
  /// The reward counts as collected when the node's last battle id is in the current PvE list. The
  /// node must have at least one battle, since the last element of its battle array is read.
  /// </summary>
  public bool IsRewardCollected(MapPrototype map, string nodeId)
  {
    string battleId = string.Empty;
    
    MapNode node;
    bool isValid = map.Nodes.TryGetValue(nodeId, out node);
    
    if(isValid)
    {
      battleId = node.Battles[node.Battles.Length - 1];
    }
    
    return _currentPveNodeState.Contains(battleId);
  }
  
  public bool WasNodeFullyComplete(MapPrototype map, string nodeId)
  {
    int numBattles = GetNumBattlesOnNode(map, nodeId);
    int numBattlesComplete = GetPreviousNumBattlesCompleteOnNode(map, nodeId);
    return numBattlesComplete == numBattles;
  }
  
  /// <summary>
  /// A map counts as complete once any battle on its BossNode has been won.
  /// </summary>
  public bool IsMapComplete(MapPrototype map)
  {
    int numBattlesComplete = GetNumBattlesCompleteOnNode(map, map.BossNode);
    return numBattlesComplete > 0;
  }
  
  public bool WasMapComplete(MapPrototype map)
  {
    int numBattlesComplete = GetPreviousNumBattlesCompleteOnNode(map, map.BossNode);
    return numBattlesComplete > 0;
  }
  
  /// <summary>
  /// Completion is checked before availability, so a completed node is never reported as Available
  /// unless ForceUnlockAll is set. Complete is raised to FullyComplete when all of the node's
  /// battles are won. Example: a node with battles {a:1, b:0} is Complete, and with {a:1, b:2} it
  /// is FullyComplete.
  /// </summary>
  public MapNodeState GetNodeState(MapPrototype map, string nodeId)
  {
    MapNodeState state = MapNodeState.Locked;

    if (ForceUnlockAll)
    {
      state = MapNodeState.Available;
    }
    else if (IsNodeComplete(map, nodeId))
    {
      state = MapNodeState.Complete;
      if (IsNodeFullyComplete(map, nodeId))
      {
        state = MapNodeState.FullyComplete;
      }
    }
    else if (IsNodeAvailable(map, nodeId))
    {
      state = MapNodeState.Available;
    }
    
    return state;
  }
  
  /// <summary>
  /// Mirrors GetNodeState on the previous snapshot, without the ForceUnlockAll override.
  /// </summary>
  public MapNodeState GetPreviousNodeState(MapPrototype map, string nodeId)
  {
    MapNodeState state = MapNodeState.Locked;

    if (WasNodeComplete(map, nodeId))
    {
      state = MapNodeState.Complete;
      if (WasNodeFullyComplete(map, nodeId))
      {
        state = MapNodeState.FullyComplete;
      }
    }
    else if (WasNodeAvailable(map, nodeId))
    {
      state = MapNodeState.Available;
    }
    
    return state;
  }
  
  /// <summary>
  /// Starts at RootNode and recurses into each node's dependencies, so it covers only nodes
  /// reachable from the root through dependency links. A node reached by several paths is evaluated
  /// again and overwrites its entry with the same value.
  /// </summary>
  public Dictionary<string, MapNodeState> GetMapState(MapPrototype map)
  {
    Dictionary<string, MapNodeState> state = new Dictionary<string, MapNodeState>();
    
    _GetMapStateRecursive(map, map.RootNode, state);
    
    return state;
  }
  
  private void _GetMapStateRecursive(MapPrototype map, string nodeId, Dictionary<string, MapNodeState> state)
  {
    MapNodeState s = GetNodeState(map, nodeId);
    state[nodeId] = s;
    
    MapNodeDependency dependency;
    bool isValid = map.Dependencies.TryGetValue(nodeId, out dependency);
    if (isValid)
    {
      foreach (string dep in dependency.Dependencies)
      {
        _GetMapStateRecursive(map, dep, state);
      }
    }
  }
  
  public Dictionary<string, MapNodeState> GetPreviousMapState(MapPrototype map)
  {
    Dictionary<string, MapNodeState> state = new Dictionary<string, MapNodeState>();

    _GetPreviousMapStateRecursive(map, map.RootNode, state);
    
    return state;
  }
  
  private void _GetPreviousMapStateRecursive(MapPrototype map, string nodeId, Dictionary<string, MapNodeState> state)
  {
    MapNodeState s = GetPreviousNodeState(map, nodeId);
    state[nodeId] = s;
    
    MapNodeDependency dependency;
    bool isValid = map.Dependencies.TryGetValue(nodeId, out dependency);
    if (isValid)
    {
      foreach (string dep in dependency.Dependencies)
      {
        _GetPreviousMapStateRecursive(map, dep, state);
      } 
    }
  }
  
  /// <summary>
  /// Fraction of PvE battles completed, from 0 to 1. Example: 10 PvE battles with 4 completed give
  /// 0.4. A map with no PvE battles gives 0/0, which in float arithmetic is NaN.
  /// </summary>
  public float GetProgressForMap(MapPrototype map)
  {
    int totalBattles = GetTotalBattlesOnMap(map, MapNodeType.PvE);
    int battlesComplete = GetTotalBattlesCompleteOnMap(map, MapNodeType.PvE);
    return (float)battlesComplete / (float)totalBattles;
  }
  
  /// <summary>
  /// Counts the defined battles on nodes of the given type, whether or not they have been won.
  /// </summary>
  public int GetTotalBattlesOnMap(MapPrototype map, MapNodeType nodeType)
  {
    int totalBattles = 0;
    Dictionary<string, MapNode>.ValueCollection nodes = map.Nodes.Values;
    foreach (MapNode node in nodes) 
    {
      totalBattles += node.Type == nodeType ? node.Battles.Length : 0;
    }
    
    return totalBattles;
  }
  
  /// <summary>
  /// Sums the per-node counts. GetNumBattlesCompleteOnNode checks the node type, so only battles on
  /// nodes of the given type are counted.
  /// </summary>
  public int GetTotalBattlesCompleteOnMap(MapPrototype map, MapNodeType type)
  {
    int totalBattles = 0;
    Dictionary<string, MapNode>.KeyCollection nodes = map.Nodes.Keys;
    foreach (string node in nodes)
    {
      totalBattles += GetNumBattlesCompleteOnNode(map, node, type);
    }
    
    return totalBattles;
  }
  
  public int GetPreviousTotalBattlesCompleteOnMap(MapPrototype map, MapNodeType type)
  {
    int totalBattles = 0;
    Dictionary<string, MapNode>.KeyCollection nodes = map.Nodes.Keys;
    foreach (string node in nodes)
    {
      totalBattles += GetPreviousNumBattlesCompleteOnNode(map, node, type);
    }
    
    return totalBattles;
  }
  
  /// <summary>
  /// Counts the nodes of the map that have at least one completed battle, checking every node.
  /// </summary>
  public int GetNumNodesCompleteOnMap(MapPrototype map, MapNodeType type)
  {
    int numNodesComplete = 0;
    
    foreach (string node in map.Nodes.Keys)
    {
      numNodesComplete += IsNodeComplete(map, node) ? 1 : 0;
    }
    
    return numNodesComplete;
  }
  
  public int GetPreviousNumNodesCompleteOnMap(MapPrototype map)
  {
    int numNodesComplete = 0;
    
    foreach (string node in map.Nodes.Keys)
    {
      numNodesComplete += WasNodeComplete(map, node) ? 1 : 0;
    }
    
    return numNodesComplete;
  }
  
  /// <summary>
  /// Uses the same PvE total as GetProgressForMap with the previous completion counts, so the two
  /// fractions can be compared directly.
  /// </summary>
  public float GetPreviousProgressForMap(MapPrototype map)
  {
    int totalBattles = GetTotalBattlesOnMap(map, MapNodeType.PvE);
    int battlesComplete = GetPreviousTotalBattlesCompleteOnMap(map, MapNodeType.PvE);
    return (float)battlesComplete / (float)totalBattles;
  }
  
  /// <summary>
  /// Returns a new list copied from the node's battles, so callers may change it; an unknown node
  /// gives an empty list.
  /// </summary>
  public static List<string> GetBattleIdsOnNode(MapPrototype map, string nodeId)
  {
    List<string> battleIds = new List<string>();
    
    MapNode node;
    bool isValid = map.Nodes.TryGetValue(nodeId, out node);
    if (isValid)
    {
      battleIds.AddRange(node.Battles);
    }
    
    return battleIds;
  }
  
  /// <summary>
  /// Returns the key of the first node, in map.Nodes enumeration order, whose battles include the
  /// id, or null when no node has it.
  /// </summary>
  public static string GetNodeIdForBattle(MapPrototype map, string battleId)
  {
    string nodeId = null;
    
    foreach (KeyValuePair<string, MapNode> kvp in map.Nodes)
    {
      if (Array.IndexOf(kvp.Value.Battles, battleId) >= 0)
      {
        nodeId = kvp.Key;
        break;
      }
    }
    
    return nodeId;
  }
  
  /// <summary>
  /// Unlike GetNodeIdForBattle, this tolerates a null map, a null node table, null nodes and null
  /// battle arrays, answering false for them.
  /// </summary>
  public static bool IsBattleOnMap(MapPrototype map, string battleId)
  {
    bool containsBattle = false;
    
    if(map != null && map.Nodes != null)
    {
      foreach (KeyValuePair<string, MapNode> kvp in map.Nodes)
      {
        if(kvp.Value != null && kvp.Value.Battles != null && Array.IndexOf(kvp.Value.Battles, battleId) >= 0)
        {
          containsBattle = true;
          break;
        }
      }
    }
    
    return containsBattle;
  }

  /// <summary>
  /// Same result as GetRatingForFirstBattleOnNode, but uses ContainsKey and the indexer in place of
  /// GetRatingForBattle.
  /// </summary>
  public int GetBattleRating(MapPrototype map, string nodeId)
  {
    int battleRating = 0;
    MapNode node;
    bool isValid = map.Nodes.TryGetValue(nodeId, out node);
    if (isValid && node.Battles.Length > 0 && _currentRatingBattles.ContainsKey(node.Battles[0]))
    {
      battleRating = _currentRatingBattles[node.Battles[0]];
    }

    return battleRating;
  }

  /// <summary>
  /// TryGetValue sets the out value to 0 when the battle has no rating, and that value is returned.
  /// </summary>
  public int GetBattleRatingForBattle(string battleID)
  {
    int battleRating = 0;
    _currentRatingBattles.TryGetValue(battleID, out battleRating);
    return battleRating;
  }

  // returns the first battle id of the node that depends on the given battle's node
  public string GetNextBattle(MapPrototype map, string battleId)
  {
    // Scans nodes in map.Nodes order and stops at the first node whose dependency list names the
    // battle's node. When several nodes depend on it, which one is chosen depends on enumeration
    // order. Returns string.Empty when nothing depends on it.
    string nodeId = GetNodeIdForBattle(map, battleId);

    foreach (KeyValuePair<string, MapNode> kvp in map.Nodes)
    {
      MapNodeDependency nodeDep;
      bool isValid = map.Dependencies.TryGetValue(kvp.Key, out nodeDep);

      if (isValid)
      {
        string[] dependencies = nodeDep.Dependencies;
        for (int i = 0; i < dependencies.Length; ++i)
        {
          if (dependencies[i] == nodeId)
          {
            return kvp.Value.Battles[0];
          }
        }
      }
      
    }

    return string.Empty;
  }

  public string GetLastAvailableNode(CampaignPrototype campaign, MapPrototype map)
  {
    string availableNodeId;

    // PvP and SurvivalMode campaigns always answer with the root node, without any state lookup.
    if (campaign.Type == CampaignType.PvP || campaign.Type == CampaignType.SurvivalMode)
    {
      availableNodeId = map.RootNode;
    }
    else
    {
      // Start at the boss node and see if it is available.  If it is, we are
      // on the last node.  If not, traverse the dependencies until we find the first 
      // one that is available.
      availableNodeId = map.BossNode;
      // The boss id is set beforehand because the search writes availableNodeId only when it finds
      // an Available node; if none is found, the boss node is returned.
      TryGetLastAvailableNodeFromNode(map, map.BossNode, ref availableNodeId);
    }

    return availableNodeId;
  }

  /// <summary>
  /// Depth-first search from nodeId through dependency links, stopping at the first node whose
  /// state is exactly Available. Complete and Locked nodes are not accepted, and the search
  /// continues into their dependencies in listed order. Example: a Locked boss depends on [X, Y], X
  /// is Complete and depends on [W], and W and Y are Available. The result is W, since X's branch
  /// is searched before Y.
  /// </summary>
  private bool TryGetLastAvailableNodeFromNode(MapPrototype map, string nodeId, ref string availableNodeid)
  {
    bool wasAvailableNodeFound = false;

    MapNodeState state = GetNodeState(map, nodeId);

    if (state == MapNodeState.Available)
    {
      availableNodeid = nodeId;
      wasAvailableNodeFound = true;
    }
    else
    {
      MapNodeDependency dependency;
      bool isValid = map.Dependencies.TryGetValue(nodeId, out dependency);

      if (isValid)
      {
        for (int i = 0, iend = dependency.Dependencies.Length; i < iend; ++i)
        {
          string depNode = dependency.Dependencies[i];
          
          wasAvailableNodeFound = TryGetLastAvailableNodeFromNode(map, depNode, ref availableNodeid);
          if (wasAvailableNodeFound)
          {
            break;
          }
        }
      }
    }

    return wasAvailableNodeFound;
  }
  
  /// <summary>
  /// True only for a Normal campaign when the battle is the first battle of the map's boss node,
  /// its completion count is exactly 1, the map is not the campaign's last, and the battle's map is
  /// not the heroic one. Example: with four maps and mapIndex 1, a first win on the boss battle
  /// gives true; a second win, with count 2, gives false.
  /// </summary>
  public bool IsNewChapterUnlocked(RalveRen app, CampaignPrototype campaign, int mapIndex, string battleProtoID)
  {
    bool isNewChapterUnlocked = false;
    
    ProtoDBManager dbManager = app.GetProtoDB();
    
    if (campaign.Type == CampaignType.Normal)
    {
      if (mapIndex < campaign.Maps.Length)
      {
        CampaignMap map = campaign.Maps[mapIndex];
        string mapId = map.GetMapIDForBattle(battleProtoID);
        
        string heroicMapId = GetHeroicMapId(campaign, mapIndex);
        // Battles resolved to the heroic map never unlock a chapter.
        if (mapId == heroicMapId) return false;
        
        MapPrototype mapProto = dbManager.GetPrototype<MapPrototype>(mapId);

        bool isLastMap = mapIndex == campaign.Maps.Length - 1;
        MapNode bossNode = mapProto.Nodes[mapProto.BossNode];
        if (bossNode.Battles[0] == battleProtoID && GetNumBattlesCompleted(battleProtoID) == 1 && !isLastMap)
        {
          isNewChapterUnlocked = true;
        }
      }
    }
    
    return isNewChapterUnlocked;
  }

  /// <summary>
  /// Like IsNewChapterUnlocked, but without the heroic, last-map and completion-count checks. It
  /// only tests that the battle is the first battle of the boss node, on any map of a Normal
  /// campaign.
  /// </summary>
  public bool IsEndOfChapter(RalveRen app, CampaignPrototype campaign, int mapIndex, string battleProtoID)
  {
    bool isEndOfChapter = false;

    ProtoDBManager dbManager = app.GetProtoDB();

    if (campaign.Type == CampaignType.Normal)
    {
      if (mapIndex < campaign.Maps.Length)
      {
        CampaignMap map = campaign.Maps[mapIndex];
        string mapId = map.GetMapIDForBattle(battleProtoID);

        MapPrototype mapProto = dbManager.GetPrototype<MapPrototype>(mapId);

        MapNode bossNode = mapProto.Nodes[mapProto.BossNode];
        if (bossNode.Battles[0] == battleProtoID)
        {
          isEndOfChapter = true;
        }
      }
    }

    return isEndOfChapter;
  }
  
  /// <summary>
  /// Returns the NormalMapID of the map after mapIndex, or String.Empty when mapIndex is the last
  /// one. Example: with three maps, mapIndex 2 fails 3 &gt; 3 and gives String.Empty.
  /// </summary>
  public string GetNextChapterMapId(CampaignPrototype campaign, int mapIndex) {
    if (campaign.Maps.Length > mapIndex + 1) {
      CampaignMap map = campaign.Maps[mapIndex + 1];
      return map.NormalMapID;
    }
    return String.Empty;
  }
  
  /// <summary>
  /// mapIndex must be a valid index into campaign.Maps, or the array access throws.
  /// </summary>
  public string GetHeroicMapId(CampaignPrototype campaign, int mapIndex) {
    CampaignMap map = campaign.Maps[mapIndex];
    return map.HardMapID;
  }
}
