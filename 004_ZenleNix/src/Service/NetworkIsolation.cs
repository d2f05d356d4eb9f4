/*
 * Turns loopback access for the Microsoft Edge app container on or off through LoopUtil. It
 * returns without a change on Windows versions before 8 or when no Edge container is present, and
 * it saves only when the requested state differs from the current one.
 */
using Loopback;
using System;
using ZenleNix.Client;
using ZenleNix.Client.Helper;

namespace ZenleNix.Service
{
    public static class NetworkIsolation
    {
        const string EDGE_CONTAINERNAME = "Microsoft.MicrosoftEdge_8wekyb3d8bbwe";

        public static void SetEdgeLoopback(bool enabled)
        {
            Log.Debug("SetEdgeLoopback: {0}", SystemInfo.Version.ToString());
            if (SystemInfo.Version < SystemInfo.WindowsVersion.Win8)
            {
                return;
            }
            LoopUtil loopUtil = new LoopUtil();

            // Both sides are lowered, so the match ignores case; Find returns null when no
            // container matches.
            LoopUtil.AppContainer edgeAppContainer = loopUtil.Apps.Find(p => p.appContainerName.ToLowerInvariant() == EDGE_CONTAINERNAME.ToLowerInvariant());
            if (edgeAppContainer == null)
            {
                Log.Debug("SetEdgeLoopback: Edge not found");
                return;
            }
            // Skipping equal states avoids a needless SaveLoopbackState call.
            if (edgeAppContainer.LoopUtil != enabled)
            {
                Log.Debug("SetEdgeLoopback: {0}", enabled ? "enabled" : "disabled");
                edgeAppContainer.LoopUtil = enabled;
                // The in-memory flag has already been changed when this save fails, and the
                // exception reaches the caller.
                if (!loopUtil.SaveLoopbackState())
                {
                    throw new Exception("NetworkIsolationSetAppContainerConfig failed for Edge");
                }
            }
            else
            {
                Log.Debug("SetEdgeLoopback: nothing to do, already {0}", enabled ? "enabled" : "disabled");
            }
        }
    }
}
