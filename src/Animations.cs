/*
 * Static helpers that play effects on players, characters and rune stones, reusing effect assets
 * taken from the incinerator prefab. Eat plays consume effects and the eat animation, and Kneel
 * holds an emote while input is blocked and then runs a callback. DistantThunder and
 * LightningStrike spawn incinerator assets and switch their child objects on or off to get a
 * thunder flash or a lightning hit.
 */
using HarmonyLib;
using Jotunn.Extensions;
using UnityEngine;
using Zen.Lib;

namespace ZenPortal
{
    internal static class Animations
    {
        /// <summary>
        /// Looked up again on every access and not cached; both thunder and lightning read their
        /// assets from it.
        /// </summary>
        private static Incinerator IncineratorPrefab => GlobalStatic.GetPrefab<Incinerator>("incinerator");

        public static void Eat(Humanoid human, ItemDrop.ItemData item)
        {
            human.m_consumeItemEffects.Create(
                human.transform.position,
                Quaternion.identity
            );
            human.m_zanim.SetTrigger("eat");
            // The hand visual is only set when the item's shared data maps to a registered prefab;
            // otherwise only the effects and the trigger play.
            if (ObjectDB.instance.TryGetItemPrefab(item.m_shared, out var prefab))
            {
                human.SetUseHandVisual(prefab, item.m_shared.m_foodEatAnimTime);
            }
        }

        /// <summary>
        /// The emote stops after the delay only if autoStand is true, while onFinished is invoked
        /// in either case.
        /// </summary>
        public static void Kneel(this Player player, float seconds, System.Action onFinished = null,
            bool autoStand = true)
        {
            player.StartEmote("kneel", true);
            // Input is blocked for the same number of seconds the emote lasts, so the player
            // cannot act while kneeling.
            PlayerController.SetTakeInputDelay(seconds);
            player.Delay(seconds, () =>
            {
                // Unity null check, since the player may be destroyed before the delay ends;
                // StopEmote is then skipped but the callback still runs.
                if (player && autoStand)
                {
                    player.StopEmote();
                }

                onFinished?.Invoke();
            });
        }

        public static void DistantThunder(this Character character) => DistantThunder(character.transform);
        public static void DistantThunder(this RuneStone runestone) => DistantThunder(runestone.transform);

        static void DistantThunder(Transform transform)
        {
            // Effects are placed one unit behind the transform. Only the direct children of each
            // spawned object are switched.
            foreach (var asset in IncineratorPrefab.m_leverEffects.Create(
                         transform.position - transform.forward, Quaternion.identity))
            {
                foreach (Transform child in asset.transform)
                {
                    var name = child.name;
                    // Sparks and the lever sound are turned off and the point lights are forced
                    // on.
                    if (name == "Sparks" || name == "sfx_lever") child.gameObject.SetActive(false);
                    else if (child.name.StartsWith("Point light")) child.gameObject.SetActive(true);
                }
            }
        }


        /// <summary>
        /// Characters get no knockback by default, while rune stones default to knockback.
        /// </summary>
        public static void LightningStrike(this Character character, bool knockback = false) =>
            LightningStrike(character.transform.position, Quaternion.identity, knockback);

        public static void LightningStrike(this RuneStone runestone, bool knockback = true)
        {
            var transform = runestone.transform;
            LightningStrike(transform.position - transform.forward * 0.5f, Quaternion.identity, knockback);
        }

        static void LightningStrike(Vector3 position, Quaternion rotation, bool knockback)
        {
            // The vfx_RockHit children are enabled, AOE_ROD is disabled, and AOE_AREA is only
            // active when knockback is requested.
            foreach (Transform transform in Object.Instantiate(IncineratorPrefab.m_lightingAOEs, position, rotation)
                         .transform)
            {
                if (transform.name.StartsWith("vfx_RockHit")) transform.gameObject.SetActive(true);
                else if (transform.name == "AOE_ROD") transform.gameObject.SetActive(false);
                else if (transform.name == "AOE_AREA") transform.gameObject.SetActive(knockback);
            }
        }
    }
}
