/*
 * Harmony patches that share the static ScrapRefund state: a successful DroneEconomy.Scrap grants
 * and saves a refund for the scrapped drone, and the drone bay's PressScrap clears that state
 * first and, on success, adds the refund's description to the screen's private _message field by
 * reflection.
 */
using HarmonyLib;
using GraveyardOrbit.UI;

namespace GraveyardOrbit.Tweaks
{
    // A successful scrap grants a refund and saves; the drone bay's message then names the refund.
    internal static class ScrapRefundPatches
    {
        [HarmonyPatch(typeof(DroneEconomy), nameof(DroneEconomy.Scrap))]
        internal static class ScrapPatch
        {
            static void Postfix(DroneData d, bool __result)
            {
                // Cleared before the result check, so a failed scrap leaves no earlier refund
                // behind.
                ScrapRefund.Clear();
                if (!__result) return;
                ScrapRefund.GrantFor(d);
                if (ScrapRefund.HasRefund) GameState.I?.Save(false);
            }
        }

        [HarmonyPatch(typeof(DroneBayScreen), "PressScrap")]
        internal static class ScrapMessagePatch
        {
            /// <summary>
            /// Clearing here means the postfix only reports a refund granted during this press.
            /// </summary>
            static void Prefix() => ScrapRefund.Clear();

            static void Postfix(DroneBayScreen __instance, bool __result)
            {
                if (!__result || !ScrapRefund.HasRefund) return;
                var note = ScrapRefund.Describe();
                if (string.IsNullOrEmpty(note)) return;
                try
                {
                    var t = Traverse.Create(__instance);
                    var cur = t.Field("_message").GetValue<string>();
                    if (string.IsNullOrEmpty(cur)) return;
                    // The current message M becomes "M · note"; an empty message is left alone, so
                    // the note never stands by itself.
                    t.Field("_message").SetValue(cur + " · " + note);
                    __instance.Refresh();
                }
                catch { }
            }
        }
    }
}
