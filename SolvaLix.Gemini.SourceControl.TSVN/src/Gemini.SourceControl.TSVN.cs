using System;
using System.Diagnostics;
using System.Net;
using System.Security.Cryptography;
using SolvaLix.Gemini.Commons.Entity;
using SolvaLix.Gemini.Commons.Rest;
using SolvaLix.Gemini.Logging;
using SolvaLix.Gemini.SourceControl.TSVN.Properties;
using SolvaLix.Gemini.WebServices;

namespace SolvaLix.Gemini.SourceControl.TSVN
{
    public class Program
    {
        /// <summary>
        /// Set once in Main before either handler runs; both handlers call through it.
        /// </summary>
        public static ServiceManager GeminiServiceManager;

        enum Action
        {
            PreCommit,
            PostCommit
        }

        /// <summary>
        /// Called by the SVN Client but can also be called from the Gemini UI
        /// when called from Gemini, there are 2 parameters, the first is the "action"...either "pre-commit" or "post-commit"
        /// and the second one is for "pre-commit" is the message file - this is the file that is the source control comment
        /// and the second one for "post commit" is for the revision ID (NOT the Gemini Issue ID).
        /// </summary>
        private static int Main(string[] args)
        {
            DiagnosticsManager.TraceMessage("Main");

            Action action = Action.PostCommit;

            foreach (string argument in args)
            {
                DiagnosticsManager.TraceMessage("Argument: " + argument);
            }

            bool debugMode = false;

            // Empty args throws here before any try block, so the process ends with an unhandled
            // exception.
            switch (args[0])
            {
                case "pre-commit":
                    action = Action.PreCommit;
                    break;
                case "pre-commit-debug":
                    action = Action.PreCommit;
                    debugMode = true;
                    break;
                case "post-commit":
                    action = Action.PostCommit;
                    break;
                case "post-commit-debug":
                    action = Action.PostCommit;
                    debugMode = true;
                    break;
                default:
                    string error = string.Format("Unknown action was passed to the connector: {0}. Can't continue.", args[0]);
                    DiagnosticsManager.TraceMessage(error);
                    Console.Error.WriteLine(error);
                    return 1;
            }

            if (debugMode)
            {
                // The debug actions pause at a debugger breakpoint before any connection is made.
                Debugger.Break();
            }

            //Build the service 
            DiagnosticsManager.TraceMessage("Constructing Service Manager.");

            GeminiServiceManager = new ServiceManager(Settings.Default.GeminiURL, Settings.Default.GeminiUsername, Settings.Default.GeminiPassword, Settings.Default.GeminiAPIKey, Settings.Default.UseWindowsAuthentication);

            DiagnosticsManager.TraceMessage("Constructed Service Manager.");
            DiagnosticsManager.TraceMessage("Gemini Username: " + Settings.Default.GeminiUsername);
            // WhoAmI is a credentials and URL check; a failure here rejects the run with exit code
            // 1, which also blocks a pre-commit.
            try
            {
                DiagnosticsManager.TraceMessage("Gemini Logged in user: " + GeminiServiceManager.UsersService.WhoAmI().UserName);
            }
            catch (GeminiRestException requestException)
            {
                DiagnosticsManager.TraceMessage("**GeminiRestException: " + requestException.Message);
                DiagnosticsManager.TraceMessage("**Most likely this is due to an incorrect username/password or API Key.");
                Console.Error.WriteLine("Gemini API failure, most likely due to an incorrect username/password or API Key.");
                return 1;
            }
            catch (WebException requestException)
            {
                DiagnosticsManager.TraceMessage("**WebException: " + requestException.Message);
                DiagnosticsManager.TraceMessage("**Most likely this is due to an incorrect Gemini URL.");
                Console.Error.WriteLine("Gemini API failure, most likely due to an incorrect Gemini URL.");
                return 1;
            }

            int returnVal = 0;

            try
            {
                switch (action)
                {
                    case Action.PreCommit:
                        PreCommitHandler handler = new PreCommitHandler();
                        // Pre-commit expects the message file as args[1].
                        returnVal = handler.Handle(args[1]);
                        break;
                    case Action.PostCommit:
                        PostCommitHandler postCommitHandler = new PostCommitHandler();
                        //The last parameter is file location given as {rootfolder}#{relative path to file}
                        //The subversion client gives us {rootfolder}#"{relative path to file}"
                        //We must therefore remove the " marks around the relative path to file
                        string relativePath = args[3].Replace("\"", "");
                        // Post-commit expects revision, message file and working-copy root in
                        // args[1..3]; a non-numeric revision throws and returns 1.
                        returnVal = postCommitHandler.Handle(Convert.ToInt32(args[1]), args[2], relativePath);
                        break;
                }
            }
            catch (Exception ex)
            {
                DiagnosticsManager.TraceException("Program", ex);
                returnVal = 1;
            }

            DiagnosticsManager.TraceMessage("End Main");

            return returnVal;
        }
    }
}
