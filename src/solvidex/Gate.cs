/*
 * Gates LaserFish commands on a TallaLio account holding PLUS or a higher plan, using the static
 * LaserFishAccount helpers. Pass is the interactive path: it can prompt the user to sign in and
 * offer the pricing page. Recheck only queries the server and reports the result, without
 * prompting. Both return true only when access is allowed. Each failure is written to the Rhino
 * command line and also shown in a dialog.
 */
using System;
using static CyneDor.SharedMethods;

namespace solvidex
{
    internal static class Gate
    {
        private const string PLAN_URL = "https://shop.example/price";

        /// <summary>
        /// A null or unrecognised plan key falls through to the default case and is shown as
        /// "None".
        /// </summary>
        private static string PlanLabel(string plan)
        {
            switch (plan)
            {
                case "trial": return "PLUS (7-day free)";
                case "plus": return "PLUS";
                case "pro": return "PRO";
                case "max": return "MAX";
                default: return "None";
            }
        }

        private static string NeedPlan() =>
            "LaserFish is available on TallaLio PLUS and above.\n\n" +
            $"Your current plan: {PlanLabel(LaserFishAccount.LastPlan())}";

        /// <summary>
        /// The cached entitlement lets a repeat run skip the network. Otherwise the user is offered
        /// a sign-in first, and then the server is asked.
        /// </summary>
        public static bool Pass()
        {
            LaserFishAccount.WarmUp(msg => Rhino.RhinoApp.WriteLine(msg));
            if (LaserFishAccount.IsEntitledCached())
                return true;

            if (!LaserFishAccount.IsSignedIn())
            {
                if (!Ui.OkCancel("LaserFish needs a TallaLio account.\n\n" +
                                 "Connect your TallaLio account now?", "LaserFish"))
                    return false;
                if (!LaserFishAccount.SignIn())
                    return false;
            }

            var r = LaserFishAccount.CheckEntitlement();
            if (r == LaserFishAccount.EntResult.Allowed)
                return true;

            if (r == LaserFishAccount.EntResult.Unreachable)
            {
                Rhino.RhinoApp.WriteLine("LaserFish: Could not reach " + LaserFishAccount.ApiHost() + ".");
                Ui.Warn("Could not reach the TallaLio server (" + LaserFishAccount.ApiHost() + ").\n\n" +
                        "Check your internet connection and try again.", "LaserFish");
                return false;
            }

            // A second IsSignedIn check after a reachable but non-allowed result separates an
            // expired sign-in from a missing plan.
            if (!LaserFishAccount.IsSignedIn())
            {
                Ui.Info("Your TallaLio sign-in has expired.\n\n" +
                        "Run the command again to sign in.", "LaserFish");
                return false;
            }

            // Returns false even after the pricing page opens, so the user must run the command
            // again once subscribed.
            if (Ui.OkCancel(NeedPlan() + "\n\nOpen the pricing page?", "LaserFish"))
            {
                Ui.OpenUrl(PLAN_URL);
                Rhino.RhinoApp.WriteLine("LaserFish: Subscribe to PLUS or above, then run the command again. (" + PLAN_URL + ")");
            }
            return false;
        }

        /// <summary>
        /// Never prompts or signs in. Any non-allowed result becomes one message, chosen as
        /// unreachable first, then plan, then signed out.
        /// </summary>
        public static bool Recheck()
        {
            var r = LaserFishAccount.CheckEntitlement();
            if (r == LaserFishAccount.EntResult.Allowed)
                return true;

            bool off = r == LaserFishAccount.EntResult.Unreachable;
            string host = LaserFishAccount.ApiHost();
            bool signedIn = LaserFishAccount.IsSignedIn();
            string msg = off
                ? "Could not reach the TallaLio server (" + host + ").\n\n" +
                  "Check your internet connection and try again."
                : signedIn
                    ? NeedPlan() + "\n\nSubscribe at " + PLAN_URL + ", then try again."
                    : "Your TallaLio sign-in has expired.\n\n" +
                      "Run LaserFishLogin to sign in, then try again.";

            Rhino.RhinoApp.WriteLine(off
                ? "LaserFish: Could not reach " + host + "."
                : signedIn
                    ? "LaserFish: PLUS or above is required. (" + PLAN_URL + ")"
                    : "LaserFish: Signed out. Run LaserFishLogin to sign in.");

            // The dialog is marshalled onto Rhino's UI thread so that Recheck can be called from a
            // worker thread.
            Rhino.RhinoApp.InvokeOnUiThread((Action)(() =>
            {
                if (off)
                    Ui.Warn(msg, "LaserFish");
                else
                    Ui.Info(msg, "LaserFish");
            }));
            return false;
        }
    }
}
