using ZenleNix.Client;
using ZenleNix.Client.SQL;
using ZenleNix.Core;
using ZenleNix.Service.User_Interaction;
using System;
using System.Diagnostics;
using System.Threading;
using ZenleNix.UserTraining.Logic;

namespace ZenleNix.Service
{
    /// <summary>
    /// Decides the action for one outgoing request of one process; Check overwrites the request
    /// fields on every call, so one instance must not check two requests at the same time.
    /// </summary>
    public class InterceptRequest
    {
        /// <summary>
        /// Static so all instances share it: at most one training decision (dialog or automatic
        /// learning) runs at a time across all requests.
        /// </summary>
        private static readonly Object userTrainingDialogLock = new Object();
        private string Host;
        private int Port;
        private bool SSLConnection;
        private DateTime TimeStamp;

        private string RequestedPath = "";
        private string Referrer = "";
        public int RequestingProcessPID;

        /// <summary>
        /// Written by the rule lookups in CheckRules; process-level and HTTPS results leave it
        /// unchanged.
        /// </summary>
        public Guid ResponsibleRuleGuid = Guid.Empty;
        public Guid RequestingProcessGuid = Guid.Empty;

        public InterceptRequest(Guid requestingProcessGuid, int requestingProcessPID)
        {
            this.RequestingProcessGuid = requestingProcessGuid;
            this.RequestingProcessPID = requestingProcessPID;
        }

        /// <summary>
        /// Order is HTTPS block, then the program question, then process settings, then rules, then
        /// training. ObjectNotFound means no decision was made.
        /// </summary>
        public RuleAction Check(string host, int port, bool sslConnection, string requestedPath, string referrer)
        {
            this.Host = host;
            this.Port = port;
            this.SSLConnection = sslConnection;
            this.RequestedPath = requestedPath;
            this.Referrer = referrer;
            this.TimeStamp = System.DateTime.Now;
            // With BlockSSLTraffic set, every HTTPS request is blocked before processes or rules
            // are consulted, so even an allowed process gets BlockedByHTTPS.
            if (SSLConnection && Config.Settings.BlockSSLTraffic)
            {
                return RuleAction.BlockedByHTTPS;
            }
            else
            {
                RuleAction result = AskUserProcess();
                if (result == RuleAction.ObjectNotFound)
                    result = CheckProcessesAndRules();
                if (result != RuleAction.ObjectNotFound)
                {
                    return result;
                }
                else  //User Training allowed only when no blocking or allowing rule found - i.e. everything else is not allowed and must be intercepted
                {
                    // The lock is taken only when nothing matched, so requests decided by
                    // processes or rules never wait behind an open dialog.
                    bool Gotlock = false;
                    try
                    {
                        // The ref flag lets the finally block release the lock only if it was
                        // actually acquired.
                        Monitor.Enter(userTrainingDialogLock, ref Gotlock);
                        if (Config.Settings.UserTrainingMode)
                        {
                            if (Config.Settings.UserTrainingModeLevel_Server == UserTrainingModeLevel.AskMe)
                            {
                                return AskUser();
                            }
                            else if (Config.Settings.UserTrainingModeLevel_Server == UserTrainingModeLevel.AutoAllow)
                            {
                                return AllowCurrentConnection();
                            }
                        }
                    }
                    finally
                    {
                        if (Gotlock)
                        {
                            Monitor.Exit(userTrainingDialogLock);
                        }
                    }
                }
            }
            // Reached when training is off or the level is neither AskMe nor AutoAllow.
            return RuleAction.ObjectNotFound;
        }

        private RuleAction CheckProcessesAndRules()
        {
            // Process decisions win over rules: a blocked process stays blocked even if a rule
            // allows the host.
            RuleAction result = CheckProcesses();
            if (result != RuleAction.ObjectNotFound)
            {
                return result;
            }
            else
            {
                return CheckRules();
            }
        }

        /// <summary>
        /// Enabled is nullable: true allows, false blocks, and null or an unknown process gives no
        /// decision, so the rules get their turn.
        /// </summary>
        private RuleAction CheckProcesses()
        {
            if (!Config.Settings.EnableProcesses)
            {
                return RuleAction.ObjectNotFound;
            }
            else
            {
                Core.Process p = Globals.Processes.Find(RequestingProcessGuid);
                if (p == null)
                {
                    return RuleAction.ObjectNotFound;
                }
                else
                {
                    if (p.Enabled ?? false)
                    {
                        return RuleAction.Process_Allowed;
                    }
                    else if (p.Enabled.HasValue)
                    {
                        Log.Info(string.Format("PROCESS BLOCKED -> Process:{0}", p.Path));
                        return RuleAction.Process_Blocked;
                    }
                }
            }
            return RuleAction.ObjectNotFound;
        }



        /// <summary>
        /// The program question, asked before the rules about a known process that is neither
        /// allowed nor blocked. ObjectNotFound leaves the decision to the processes and rules.
        /// </summary>
        private RuleAction AskUserProcess()
        {
            if (!Config.Settings.UserTrainingMode_Process)
            {
                return RuleAction.ObjectNotFound;
            }
            Core.Process p = Globals.Processes.Find(RequestingProcessGuid);
            if (p == null || p.Enabled.HasValue)
            {
                return RuleAction.ObjectNotFound;
            }
            lock (userTrainingDialogLock)
            {
                // Another request of the process may have had it decided while this one waited.
                return p.Enabled.HasValue ? RuleAction.ObjectNotFound : SetProcessEnabled(p, new UserFeedback().AskUser(p, TimeStamp));
            }
        }

        /// <summary>
        /// Allow or Block (Deny) decides the process in memory and in the database; Ignore, or the
        /// Block of a dialog that could not be started, leaves it undecided.
        /// </summary>
        private RuleAction SetProcessEnabled(Core.Process p, UserTrainingResult utr)
        {
            if (utr.UserChoice != UserTrainingResult.UserChoiceEnum.Allow && utr.UserChoice != UserTrainingResult.UserChoiceEnum.Deny)
            {
                return RuleAction.ObjectNotFound;
            }
            p.Enabled = (utr.UserChoice == UserTrainingResult.UserChoiceEnum.Allow);
            using (RuleDB_Writer ruleWriter = new RuleDB_Writer())
            {
                ruleWriter.SetProcessEnabled(p.Guid, p.Enabled);
            }
            return p.Enabled.Value ? RuleAction.Process_Allowed : RuleAction.Process_Blocked;
        }

        private RuleAction CheckRules()
        {
            if (!Config.Settings.EnableRules)
            {
                return RuleAction.ObjectNotFound;
            }
            // Allow rules are checked before block and filter rules, so a host that matches both
            // an allow rule and a block rule is allowed.
            if (Globals.Rules.IsHostAllowed(RequestingProcessGuid, Host, RequestedPath, out ResponsibleRuleGuid))
            {
                return RuleAction.Rule_Allowed;
            }
            else if (Globals.Rules.IsHostBlocked(RequestingProcessGuid, Host, RequestedPath, out ResponsibleRuleGuid))
            {
                return RuleAction.Rule_Blocked;
            }
            else if (Globals.Rules.IsHostFiltered(RequestingProcessGuid, Host, RequestedPath, out ResponsibleRuleGuid))
            {
                return RuleAction.Rule_FilterList;
            }
            return RuleAction.ObjectNotFound;
        }

        private RuleAction AskUser()
        {
            // After the user picks Ignore, every AskUser call within 60000 ms returns
            // ObjectNotFound without a dialog, for all processes. After that the stopwatch is
            // reset and the next request asks again.
            if (IgnoreFor60SecondsAll.IsRunning)
            {
                if (IgnoreFor60SecondsAll.ElapsedMilliseconds < 60000)
                {
                    return RuleAction.ObjectNotFound;
                }
                else
                {
                    IgnoreFor60SecondsAll.Reset();
                }
            }

            RuleAction result = CheckProcessesAndRules(); //need to check again because of User Training caused delays
            if (result != RuleAction.ObjectNotFound)
            {
                return result;
            }

            UserFeedback utd = new UserFeedback();
            // The dialog gets domain and subdomain separately. The referrer is passed whole and
            // reduced to its host in UserFeedback.
            DomainPath.Result hostParts = DomainPath.ExtractDomainParts(Host);
            UserTrainingResult utr = utd.AskUser(hostParts.Domain,
                                                       hostParts.Subdomain,
                                                       Referrer,
                                                       RequestingProcessGuid,
                                                       RequestingProcessPID,
                                                       SSLConnection,
                                                       TimeStamp);

            // Only a dialog app that cannot be started arrives here as Block; the dialog's Block (Deny)
            // is Allow_All and writes a block rule below.
            if (utr.UserChoice == UserTrainingResult.UserChoiceEnum.RALDEVEX_Command_Block)
            {
                return RuleAction.Rule_Blocked;
            }
            else if (utr.UserChoice == UserTrainingResult.UserChoiceEnum.RALDEVEX_Command_Allow_SSL || utr.UserChoice == UserTrainingResult.UserChoiceEnum.RALDEVEX_Command_Allow_All)
            {
                //User chooses "Allow" or "Block"
                Rule nr = new Rule(DomainPath.CreatePattern(Host, utr.AllHosts), Globals.DefaultCategory, Globals.UserTrainingSource, (utr.UserChoice == UserTrainingResult.UserChoiceEnum.RALDEVEX_Command_Allow_SSL) ? RuleAction.Rule_Allowed : RuleAction.Rule_Blocked, Referrer);

                // AllConnections switches the whole process instead of adding a host rule. Both
                // the in-memory process and the database are updated, and the result comes from
                // the process, not from the rules.
                if (utr.AllConnections)
                {
                    bool processEnabled = (nr.Action == RuleAction.Rule_Allowed);
                    Core.Process p = Globals.Processes.Find(RequestingProcessGuid);
                    // If the process is not in the in-memory list, only the database row changes,
                    // but this request still gets the process result.
                    if (p != null)
                    {
                        p.Enabled = processEnabled;
                    }
                    using (RuleDB_Writer ruleWriter = new RuleDB_Writer())
                    {
                        ruleWriter.SetProcessEnabled(RequestingProcessGuid, processEnabled);
                    }

                    if (!processEnabled)
                    {
                        Log.Info(string.Format("Process for all connections BLOCKED -> Process: {0}", RequestingProcessGuid));
                        return RuleAction.Process_Blocked;
                    }
                    Log.Info(string.Format("Process for all connections ALLOWED -> Process: {0}", RequestingProcessGuid));
                    return RuleAction.Process_Allowed;
                }
                else
                {
                    string rulePattern = nr.Pattern;
                    // An existing rule with the same pattern is reused, so no duplicate is
                    // inserted.
                    Rule r = FindExistingRule(rulePattern, nr.IsRegEx == true);
                    if (r == null)
                    {
                        //new Rule

                        if (utr.AllProcesses)
                        {
                            nr.Process_Guid_List.Clear(); //clear all process assignments, so that deletion is automatic
                        }
                        else
                        {
                            nr.Process_Guid_List.Add(RequestingProcessGuid);
                        }
                        Globals.Rules.InsertUserRule(nr);
                    }
                    else
                    {
                        //does the rule with exactly same hostname and path already exist for another process (not current process)?
                        //if yes, then add current process and enable rule
                        //if no, do nothing, the unchanged rule result is OK
                        if (!r.AppliesToProcess(RequestingProcessGuid))
                        {
                            if (utr.AllProcesses)
                            {
                                r.Process_Guid_List.Clear(); //clear all process assignments, so that deletion is automatic
                            }
                            else
                            {
                                r.Process_Guid_List.Add(RequestingProcessGuid);
                            }
                            // Re-enabled so that the recheck below can match the reused rule.
                            r.Enabled = true;
                            Globals.Rules.UpdateUserRule(r);
                        }
                    }
                    return CheckRules(); //finally check again for rule matches, because CON might have been updated
                }
            }
            else if (utr.UserChoice == UserTrainingResult.UserChoiceEnum.RALDEVEX_Command_Ignore)
            {
                // Starts the shared 60-second window that is checked at the top of AskUser. The
                // current request still ends as ObjectNotFound.
                IgnoreFor60SecondsAll.Start();
            }
            return RuleAction.ObjectNotFound;
        }

        /// <summary>
        /// Automatic learning creates an allow rule for this host, or extends an existing one, for
        /// the current process only, then returns the result of a fresh rule check.
        /// </summary>
        private RuleAction AllowCurrentConnection()
        {
            RuleAction result = CheckRules(); //need to check again to recheck for overrides that might have been created while Dialog was shown

            if (result != RuleAction.ObjectNotFound)  //dont modify anything - exit method;
            {
                return result;
            }

            // For example, host "example.org" gives the pattern "example.org/@".
            Rule nr = new Rule(Host + "/@", Globals.DefaultCategory, Globals.AutomaticLearningSource, RuleAction.Rule_Allowed, Referrer);
            Rule r = FindExistingRule(nr.Pattern, nr.IsRegEx == true);
            if (r == null)
            {
                //new Rule; 
                nr.Process_Guid_List.Add(RequestingProcessGuid);
                Globals.Rules.InsertUserRule(nr);
            }
            else
            {
                //does the rule with exactly same hostname and path already exist for another process (not current process)?
                //if yes, then add current process and enable rule
                //if no, do nothing, the unchanged rule result is OK
                if (!r.AppliesToProcess(RequestingProcessGuid))
                {
                    r.Process_Guid_List.Add(RequestingProcessGuid);
                    r.Enabled = true;
                    Globals.Rules.UpdateUserRule(r);
                }
            }

            return CheckRules(); //finally check again for rule matches, because CON will probably have been updated
        }

        private bool RuleExistsEnabledOrDisabled(Guid RequestingProcessGuid, string Host, string Path)
        {
            return Globals.Rules.RuleExistsEnabledOrDisabled(RequestingProcessGuid, Host, Path);
        }

        private Rule FindExistingRule(string Host, string Path)
        {
            return Globals.Rules.FindExistingRule(Host, Path);
        }
        private Rule FindExistingRule(string Pattern, bool IsRegEx)
        {
            return Globals.Rules.FindExistingRule(Pattern, IsRegEx);
        }

        /// <summary>
        /// Shared by all instances. It is only touched inside AskUser, which runs under
        /// userTrainingDialogLock.
        /// </summary>
        private static Stopwatch IgnoreFor60SecondsAll = new Stopwatch();

    }
}
