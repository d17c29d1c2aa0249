/*
 * Draws an on-screen panel of network activity through Unity's immediate-mode GUI, with three
 * tabs: transactions, sockets and web sockets. It draws only while showStats is set. The static
 * StatsVisisble property reads or sets that flag on the component attached to AppProxy.Instance's
 * game object, and adds the component the first time it is enabled. OnGUI passes the instance's
 * state and style to the static DrawAlvitiaStats, which finds the network layer through
 * RalveRen.Instance and calls the drawer for the selected tab. Tab choice, scroll position,
 * per-entry expansion flags and the socket stat lists are kept in the state object, so they last
 * from one GUI pass to the next.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text;

public class AlvitiaStatsViewer : MonoBehaviour 
{
    /// <summary>
    /// Holds UI state that must outlive a single OnGUI call: selected tab, the Show Stats toggle,
    /// scroll position, per-stat expansion flags and the socket stat lists read by the socket tabs.
    /// </summary>
    private AlvitiaStatsViewerState _state = new AlvitiaStatsViewerState();
    private AlvitiaStatsViewerStyle _style = new AlvitiaStatsViewerStyle();

    /// <summary>
    /// Gate checked at the top of OnGUI; while false, nothing from this component is drawn.
    /// </summary>
    public bool showStats;

    /// <summary>
    /// Reading returns false when there is no proxy or no viewer component on it, so a read never
    /// creates the component.
    /// </summary>
    public static bool StatsVisisble
    {
        get
        {
            var ret = false;
            var proxy = AppProxy.Instance;
            if (proxy == null)
                return ret;

            var comp = proxy.GetComponent<AlvitiaStatsViewer>();
            if (comp != null)
                ret = comp.showStats;

            return ret;
        }
        set
        {
            var val = value;
            var proxy = AppProxy.Instance;
            if (proxy == null)
                return;

            var comp = proxy.GetComponent<AlvitiaStatsViewer>();
            // A component is added only when enabling; setting false with no component present
            // changes nothing, so disabling never attaches one.
            if (comp == null && val)
                comp = proxy.gameObject.AddComponent<AlvitiaStatsViewer>();

            if (comp != null)
                comp.showStats = val;
        }
    }

    /// <summary>
    /// Unity calls OnGUI once per GUI event (layout, repaint, input), so the whole drawing path
    /// below runs several times per frame.
    /// </summary>
    protected void OnGUI()
    {
        if (!this.showStats)
            return;

        DrawAlvitiaStats(this._state, this._style);
    }

    /// <summary>
    /// Divides by 1024 until the value is at most 1024, and uses the number of divisions to pick
    /// both the suffix and the format. Example: 1536 becomes 1.5 after one division and prints with
    /// N1 as 1.5kb. 900 needs no division and prints with N0 as 900b. The test is strictly
    /// greater-than, so exactly 1024 stays unscaled in bytes.
    /// </summary>
    private static string BytesToString(long bytes)
    {
        var orderPadding = 0;
        var fBytes = (float)bytes;
        while(fBytes > 1024.0f)
        {
            ++orderPadding;
            fBytes /= 1024.0f;
        }

        var orderStrings = new [] { "b", "kb", "mb", "gb", "tb" };
        return fBytes.ToString(orderPadding > 0 ? "N1" : "N0") + orderStrings[orderPadding];
    }

    /// <summary>
    /// Draws the tab bar and then the selected tab. It returns silently when the state, the app or
    /// its AlvitiaNet is not available, so it is safe to call before the network layer exists.
    /// </summary>
    public static void DrawAlvitiaStats(AlvitiaStatsViewerState state, AlvitiaStatsViewerStyle style)
    {
        if (state == null)
            return;

        var app = RalveRen.Instance;
        if (app == null)
            return;

        var inet = app.GetAlvitiaNet();
        if (inet == null)
            return;

        GUILayout.BeginVertical();

        GUILayout.BeginHorizontal();
        // Each tab button uses the white style when it is the active tab; GUILayout.Button reports
        // true only on the event in which the click completes.
        var pressedTransactionTab = GUILayout.Button("Transaction", state.tab == 0 ? style.whiteMiniLabel : style.miniLabel);
        var pressedSocketTab = GUILayout.Button("Socket", state.tab == 1 ? style.whiteMiniLabel : style.miniLabel);
        var pressedWebSocketTab = GUILayout.Button("Web Socket", state.tab == 2 ? style.whiteMiniLabel : style.miniLabel);
        GUILayout.EndHorizontal();

        // The press is applied after all three buttons are drawn. The switch below already draws
        // the new tab on this pass, but the button styles above still show the old tab until the
        // next pass.
        state.tab = pressedTransactionTab ? 0 : state.tab;
        state.tab = pressedSocketTab ? 1 : state.tab;
        state.tab = pressedWebSocketTab ? 2 : state.tab;

        // A tab value other than 0, 1 or 2 draws only the tab bar with no body.
        switch (state.tab)
        {
            case 0: DrawAlvitiaTransactionTab(state, style, inet); break;
            case 1: DrawAlvitiaSocketTab(state, style, inet); break;
            case 2: DrawAlvitiaWebSocketTab(state, style, inet); break;
        }

        GUILayout.EndVertical();
    }

    /// <summary>
    /// Draws a summary header (auth state, mean duration, total traffic, reachability, copy
    /// buttons). When state.visible is on, it then lists the pending requests, the in-progress
    /// transactions with abort buttons, and a scrollable history of recorded stats, newest first.
    /// </summary>
    private static void DrawAlvitiaTransactionTab(AlvitiaStatsViewerState state, AlvitiaStatsViewerStyle style, AlvitiaNet inet)
    {
        var transactionEngine = inet.TransactionEngine;
        var transactionStats = transactionEngine.Stats;
        // Returns before any layout group is opened, so an absent stats list leaves the GUI
        // begin/end pairs balanced.
        if (transactionStats == null)
            return;

        var miniLabel = style.miniLabel;
        var miniBoldLabel = style.miniBoldLabel;
        var miniButtonLeft = style.miniButtonLeft;
        var miniButtonRight = style.miniButtonRight;
        var whiteMiniLabel = style.whiteMiniLabel;
        var boldLabel = style.boldLabel;

        var averageTime = new System.TimeSpan(0);
        var sentBytes = 0L;
        var recvBytes = 0L;
        // Sums duration and traffic over every recorded stat; the duration sum is turned into a
        // mean below. Example: stats lasting 2 s and 4 s sum to 6 s, and 6 s divided by 2 entries
        // gives 3 s.
        for (int i = 0, iEnd = transactionStats.Count; i < iEnd; ++i)
        {
            var stat = transactionStats[i];
            averageTime += stat.endTime - stat.startTime;
            sentBytes += stat.bytesSent;
            recvBytes += stat.bytesReceived;
        }
        // With zero or one entry the sum is already the answer (zero, or that single duration), so
        // the division is skipped; this also avoids dividing by zero.
        if (transactionStats.Count > 1)
            averageTime = new System.TimeSpan(averageTime.Ticks / transactionStats.Count);

        // Built once and reused as a layout option for buttons and labels that should size to
        // their content rather than stretch.
        var expandWidthFalse = GUILayout.ExpandWidth(false);
        // Every colour change below is set back to this value, so GUI drawn after this method
        // keeps the caller's colour.
        var oldColor = GUI.color;

        GUILayout.BeginVertical();
        GUILayout.BeginHorizontal("Box");
        GUILayout.BeginVertical();
        GUILayout.BeginHorizontal();
        // Green when the transaction engine reports it is authenticated, red otherwise.
        GUI.color = transactionEngine.IsAuthenticated ? Color.green : Color.red;
        GUILayout.Label("Auth", miniLabel);
        GUI.color = oldColor;
        GUILayout.Label(averageTime.ToString(), miniLabel);
        GUI.color = Color.cyan;
        GUILayout.Label(BytesToString(sentBytes)+" ->", miniBoldLabel);
        GUI.color = Color.cyan;
        GUILayout.Label(BytesToString(recvBytes)+" <-", miniBoldLabel);
        GUI.color = oldColor;
        // The toggle's result is stored in state.visible and gates every detailed section below.
        state.visible = GUILayout.Toggle(state.visible, "Show Stats");
        GUILayout.EndHorizontal();
        GUILayout.BeginHorizontal();
        var reach = inet.NetworkReachability;
        // A reachability value outside these four cases keeps the colour restored just above.
        switch (reach)
        {
            case AlvitiaReachability.Unknown: GUI.color = Color.white; break;
            case AlvitiaReachability.NotReachable: GUI.color = Color.red; break;
            case AlvitiaReachability.CarrierDataNetwork: GUI.color = Color.yellow; break;
            case AlvitiaReachability.LocalAreaDataNetwork: GUI.color = Color.green; break;
        }

        GUILayout.Label(reach.ToString(), miniLabel);
        GUI.color = oldColor;
        var onCopyUUIDPressed = GUILayout.Button("Copy UUID", miniButtonLeft);
        var onCopyAccountIdPressed = GUILayout.Button("Copy Account ID", miniButtonRight);
        GUILayout.EndHorizontal();
        GUILayout.EndVertical();
        GUILayout.EndHorizontal();

        // The copy actions run after the header's layout groups are closed; the button results
        // were captured earlier, so the layout of this pass is not affected.
        if (onCopyUUIDPressed)
        {
            GUIUtility.systemCopyBuffer = transactionEngine.Identity.UUID;
        }

        if (onCopyAccountIdPressed)
        {
            GUIUtility.systemCopyBuffer = transactionEngine.Identity.AccountId;
        }

        if (state.visible)
        {
            // Each pending request gets a box with its host, an optional controller::action line
            // and its request headers.
            if (transactionEngine.PendingRequestCount > 0)
            {
                var list = transactionEngine.PendingRequests;
                for (int i = 0, iEnd = list.Count; i < iEnd; ++i)
                {
                    var pendingRequest = list[i];

                    GUILayout.BeginHorizontal("Box");
                    GUILayout.BeginVertical();
                    GUILayout.BeginHorizontal();
                    GUI.color = oldColor;
                    GUILayout.Label(pendingRequest.host.ToString(), whiteMiniLabel);
                    GUILayout.EndHorizontal();

                    // The controller line appears only when a controller is set, and the action
                    // suffix is left off when the action is empty. Example: controller "user" with
                    // action "login" shows "user::login", and with no action shows "user".
                    if (!string.IsNullOrEmpty(pendingRequest.controller))
                    {
                        GUILayout.BeginHorizontal();
                        GUILayout.Label(pendingRequest.controller + (string.IsNullOrEmpty(pendingRequest.action) ? string.Empty : "::" + pendingRequest.action), miniLabel);
                        GUILayout.EndHorizontal();
                    }

                    GUI.color = oldColor;
                    if (pendingRequest.headers != null)
                    {
                        GUILayout.BeginHorizontal();
                        GUILayout.BeginVertical();
                        GUILayout.Label("Request Headers", boldLabel);
                        foreach(var header in pendingRequest.headers)
                        {
                            GUILayout.BeginHorizontal();
                            GUILayout.Label(header.Key);
                            GUILayout.Label(header.Value);
                            GUILayout.EndHorizontal();
                        }
                        GUILayout.EndVertical();
                        GUILayout.EndHorizontal();
                    }

                    GUILayout.EndVertical();
                    GUILayout.EndHorizontal();
                }
            }

            if (transactionEngine.InProgressCount > 0)
            {
                var list = transactionEngine.InProgress;
                // One builder serves every progress bar and is cleared at the start of each
                // iteration.
                var strBuilder = new System.Text.StringBuilder();
                for (int i = 0, iEnd = list.Count; i < iEnd; ++i)
                {
                    var transaction = list[i];

                    strBuilder.Remove(0, strBuilder.Length);
                    strBuilder.Append('[');
                    // Progress is mapped onto a 20-character bar. Example: Progress 0.37 gives
                    // (int)7.4 = 7, so the bar is 7 '=' followed by 13 '_' inside brackets. The
                    // cast truncates, so the bar is full only when Progress reaches 1.0.
                    var progressTics = (int)(transaction.Progress * 20.0f);
                    for (var j = 0; j < progressTics; ++j)
                        strBuilder.Append('=');
                    for (var j = progressTics; j < 20; ++j)
                        strBuilder.Append('_');
                    strBuilder.Append(']');

                    GUILayout.BeginHorizontal("Box");
                    GUILayout.BeginVertical();
                    GUILayout.BeginHorizontal();
                    GUI.color = oldColor;
                    GUILayout.Label(transaction.Host.ToString(), whiteMiniLabel);
                    GUI.color = Color.red;
                    var onAbortPressed = GUILayout.Button("X", expandWidthFalse);
                    GUILayout.EndHorizontal();
                    GUILayout.BeginHorizontal();
                    GUI.color = Color.green;
                    GUILayout.Label(strBuilder.ToString(), miniLabel);
                    GUI.color = oldColor;
                    // Elapsed time is taken from the local clock on every pass, so it keeps
                    // growing while the transaction is running.
                    GUILayout.Label((System.DateTime.Now - transaction.StartTime).ToString(), miniLabel);
                    GUI.color = Color.cyan;
                    GUILayout.Label(BytesToString(transaction.BytesUploaded)+" ->", miniBoldLabel);
                    GUI.color = Color.cyan;
                    GUILayout.Label(BytesToString(transaction.BytesDownloaded)+" <-", miniBoldLabel);
                    GUI.color = oldColor;
                    GUILayout.Label(transaction.NumRetries + " r", miniLabel);
                    GUILayout.Label(transaction.NumTimeouts + " t", miniLabel);
                    GUILayout.EndHorizontal();
                    GUILayout.EndVertical();
                    GUILayout.EndHorizontal();

                    // Abort is called only after this entry's layout groups are closed, so the
                    // begin/end pairs for this pass stay matched.
                    if (onAbortPressed)
                    {
                        transaction.Abort();
                    }
                }
            }

            GUI.color = oldColor;
            // The scroll position is written back to state so it persists between passes.
            state.scroll = GUILayout.BeginScrollView(state.scroll);
            GUILayout.BeginVertical();

            // Walks backward so the last-added stat is drawn at the top.
            for (var i = transactionStats.Count - 1; i >= 0; --i)
            {
                var stat = transactionStats[i];
                GUI.color = oldColor;

                GUILayout.BeginHorizontal("Box");
                GUILayout.BeginVertical();
                GUILayout.BeginHorizontal();
                bool isStatViewFull;
                // Expansion flags are keyed by stat id. TryGetValue leaves false for an id not
                // seen yet, and the toggle's result is written back so the choice persists. Stats
                // that share an id share one flag.
                state.isFullView.TryGetValue(stat.id, out isStatViewFull);
                isStatViewFull = GUILayout.Toggle(isStatViewFull, "", expandWidthFalse);
                state.isFullView[stat.id] = isStatViewFull;
                GUILayout.Label(stat.host.ToString(), whiteMiniLabel);
                GUILayout.EndHorizontal();
                GUILayout.BeginHorizontal();
                GUI.color = oldColor;
                GUILayout.Label("HTTP: ", miniLabel, expandWidthFalse);
                // Each of the three codes shows green only for an exact OK value and red for any
                // other value.
                GUI.color = stat.httpResponseCode == AlvitiaHTTPCode.OK ? Color.green : Color.red;
                GUILayout.Label(stat.httpResponseCode.ToString(), miniLabel, expandWidthFalse);
                GUILayout.Space(5.0f);
                GUI.color = oldColor;
                GUILayout.Label("TXN: ", miniLabel, expandWidthFalse);
                GUI.color = stat.transactionResponseCode == AlvitiaHTTPCode.OK ? Color.green : Color.red;
                GUILayout.Label(stat.transactionResponseCode.ToString(), miniLabel, expandWidthFalse);
                GUILayout.Space(5.0f);
                GUI.color = oldColor;
                GUILayout.Label("IR: ", miniLabel, expandWidthFalse);
                GUI.color = stat.responseCode == AlvitiaResponseCode.OK ? Color.green : Color.red;
                GUILayout.Label(stat.responseCode.ToString(), miniLabel, expandWidthFalse);
                GUI.color = oldColor;
                GUILayout.EndHorizontal();
                GUILayout.BeginHorizontal();
                GUILayout.Label((stat.endTime - stat.startTime).ToString(), miniLabel);
                GUI.color = Color.cyan;
                GUILayout.Label(BytesToString(stat.bytesSent)+" ->", miniBoldLabel);
                GUI.color = Color.cyan;
                GUILayout.Label(BytesToString(stat.bytesReceived)+" <-", miniBoldLabel);
                GUI.color = oldColor;
                GUILayout.Label(stat.numRetries + " r", miniLabel);
                GUILayout.Label(stat.numTimeouts + " t", miniLabel);
                GUILayout.EndHorizontal();

                if (isStatViewFull)
                {
                    GUI.color = oldColor;

                    if (stat.requestHeaderes != null)
                    {
                        GUILayout.BeginVertical();
                        GUILayout.Label("Request Headers", boldLabel);
                        foreach(var header in stat.requestHeaderes)
                        {
                            GUILayout.BeginHorizontal();
                            GUILayout.Label(header.Key);
                            GUILayout.Label(header.Value);
                            GUILayout.EndHorizontal();
                        }
                        GUILayout.EndVertical();
                        GUILayout.Space(5.0f);
                    }

                    if (stat.responseHeaders != null)
                    {
                        GUILayout.BeginVertical();
                        GUILayout.Label("Response Headers", boldLabel);
                        foreach(var header in stat.responseHeaders)
                        {
                            GUILayout.BeginHorizontal();
                            GUILayout.Label(header.Key);
                            GUILayout.Label(header.Value);
                            GUILayout.EndHorizontal();
                        }
                        GUILayout.EndVertical();
                        GUILayout.Space(5.0f);
                    }

                    GUILayout.BeginVertical();
                    GUILayout.BeginHorizontal();
                    GUILayout.Label("Request Data", boldLabel);
                    var onCopyRequestDataPressed = GUILayout.Button("Copy", expandWidthFalse);
                    GUILayout.EndHorizontal();
                    if (onCopyRequestDataPressed)
                    {
                        GUIUtility.systemCopyBuffer = stat.requestData;
                    }
                    var requestData = stat.requestData;
                    // The displayed text is capped at 8192 characters: longer data keeps its first
                    // 8189 characters plus "...", exactly 8192 in all. The Copy button above
                    // always copies the full, uncut string.
                    if (requestData.Length > 8192)
                        requestData = requestData.Substring(0, 8192-3)+"...";
                    // Literal backslash-n sequences are turned into real line breaks for display
                    // only; the copied string is unchanged.
                    GUILayout.TextArea(requestData.Replace("\\n","\n"));
                    GUILayout.EndVertical();

                    GUILayout.Space(5.0f);

                    GUILayout.BeginVertical();
                    GUILayout.BeginHorizontal();
                    GUILayout.Label("Response Data", boldLabel);
                    var onCopyResponseDataPressed = GUILayout.Button("Copy", expandWidthFalse);
                    GUILayout.EndHorizontal();
                    if (onCopyResponseDataPressed)
                    {
                        GUIUtility.systemCopyBuffer = stat.responseData;
                    }

                    var responseData = stat.responseData;
                    // Same 8192-character display cap as the request data; the Copy button copies
                    // the full response text.
                    if (responseData.Length > 8192)
                        responseData = responseData.Substring(0, 8192-3)+"...";
                    GUILayout.TextArea(responseData.Replace("\\n","\n"));
                    GUILayout.EndVertical();
                }

                GUILayout.EndVertical();
                GUILayout.EndHorizontal();
            }

            GUILayout.EndVertical();
            GUILayout.EndScrollView();
        }

        GUILayout.EndVertical();

        GUI.color = oldColor;
    }

    /// <summary>
    /// Each pass hands state.socketStats to the socket engine and then draws one box per entry in
    /// that list. Each box shows the host, a Connected label coloured by isConnected, the address
    /// type and protocol, and the bytes sent and received.
    /// </summary>
    private static void DrawAlvitiaSocketTab(AlvitiaStatsViewerState state, AlvitiaStatsViewerStyle style, AlvitiaNet inet)
    {
        var socketEngine = inet.SocketEngine;

        GUILayout.BeginVertical();
        var oldColor = GUI.color;
        var expandWidthFalse = GUILayout.ExpandWidth(false);
        
        // The list kept in state is passed to the engine and then read below, so the engine's call
        // decides which sockets appear on this pass.
        socketEngine.GetSocketStats(state.socketStats);

        for (int i = 0, iEnd = state.socketStats.Count; i < iEnd; ++i)
        {
            GUI.color = oldColor;

            var stat = state.socketStats[i];
            GUILayout.BeginHorizontal();
            GUILayout.BeginVertical("Box");

            GUILayout.BeginHorizontal();
            GUILayout.Toggle(false, "", expandWidthFalse);
            GUILayout.Label(stat.host.ToString(), style.whiteMiniLabel);
            GUI.color = Color.red;
            var onClosePressed = GUILayout.Button("X", expandWidthFalse);
            GUILayout.EndHorizontal();

            GUILayout.BeginHorizontal();

            // Green when the socket reports it is connected, red otherwise; the colour is reset
            // right after so only this label is tinted.
            GUI.color = stat.isConnected ? Color.green : Color.red;
            GUILayout.Label("Connected", style.whiteMiniLabel);
            GUI.color = oldColor;

            GUILayout.Label(stat.addressType.ToString(), style.miniBoldLabel);
            GUILayout.Label(stat.socketProtocol.ToString(), style.miniBoldLabel);
            GUILayout.EndHorizontal();

            GUILayout.BeginHorizontal();
            GUI.color = Color.cyan;
            GUILayout.Label(BytesToString(stat.bytesSent)+" ->", style.miniBoldLabel);
            GUI.color = Color.cyan;
            GUILayout.Label(BytesToString(stat.bytesReceived)+" <-", style.miniBoldLabel);
            GUI.color = oldColor;
            GUILayout.Label(0 + " r", style.miniLabel);
            GUILayout.Label(0 + " t", style.miniLabel);
            GUILayout.EndHorizontal();

            GUILayout.EndVertical();
            GUILayout.EndHorizontal();

            if (onClosePressed)
            {
            }
        }
        
        GUILayout.EndVertical();
        GUI.color = oldColor;
    }

    /// <summary>
    /// Uses the same layout as the socket tab, filled from GetWebSocketStats into
    /// state.webSocketStats, and adds the entry's web socket key to the status row.
    /// </summary>
    private static void DrawAlvitiaWebSocketTab(AlvitiaStatsViewerState state, AlvitiaStatsViewerStyle style, AlvitiaNet inet)
    {
        var socketEngine = inet.SocketEngine;

        GUILayout.BeginVertical();
        var oldColor = GUI.color;
        var expandWidthFalse = GUILayout.ExpandWidth(false);
        
        // The state's web-socket list is handed to the engine and then read back below for this
        // pass.
        socketEngine.GetWebSocketStats(state.webSocketStats);

        for (int i = 0, iEnd = state.webSocketStats.Count; i < iEnd; ++i)
        {
            GUI.color = oldColor;

            var stat = state.webSocketStats[i];
            GUILayout.BeginHorizontal();
            GUILayout.BeginVertical("Box");

            GUILayout.BeginHorizontal();
            GUILayout.Toggle(false, "", expandWidthFalse);
            GUILayout.Label(stat.host.ToString(), style.whiteMiniLabel);
            GUI.color = Color.red;
            var onClosePressed = GUILayout.Button("X", expandWidthFalse);
            GUILayout.EndHorizontal();

            GUILayout.BeginHorizontal();

            GUI.color = stat.isConnected ? Color.green : Color.red;
            GUILayout.Label("Connected", style.whiteMiniLabel);
            GUI.color = oldColor;

            // The key is shown as plain text next to the address type and protocol.
            GUILayout.Label("Web Socket Key: "+stat.webSocketKey, style.miniBoldLabel);
            GUILayout.Label(stat.addressType.ToString(), style.miniBoldLabel);
            GUILayout.Label(stat.socketProtocol.ToString(), style.miniBoldLabel);
            GUILayout.EndHorizontal();

            GUILayout.BeginHorizontal();
            GUI.color = Color.cyan;
            GUILayout.Label(BytesToString(stat.bytesSent)+" ->", style.miniBoldLabel);
            GUI.color = Color.cyan;
            GUILayout.Label(BytesToString(stat.bytesReceived)+" <-", style.miniBoldLabel);
            GUI.color = oldColor;
            GUILayout.Label(0 + " r", style.miniLabel);
            GUILayout.Label(0 + " t", style.miniLabel);
            GUILayout.EndHorizontal();

            GUILayout.EndVertical();
            GUILayout.EndHorizontal();

            if (onClosePressed)
            {
            }
        }
        
        GUILayout.EndVertical();
        GUI.color = oldColor;
    }
}
