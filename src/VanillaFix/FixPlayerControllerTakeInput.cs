/*
 * Keeps input blocked while takeInputDelay is positive, except look input, which passes whenever
 * the original allowed it.
 */
using HarmonyLib;

namespace ZenPortal.VanillaFix;

[HarmonyPatch]
static class FixPlayerControllerTakeInput
{
    [HarmonyPostfix]
    [HarmonyPatch(typeof(PlayerController), nameof(PlayerController.TakeInput))]
    static void PlayerController_TakeInput(PlayerController __instance, bool look, ref bool __result)
    {
        if (!__result) return;

        __result = look || PlayerController.takeInputDelay <= 0;
    }
}
