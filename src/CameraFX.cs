/*
 * Switches a color-inverting channel mixer on the main camera's post-processing color grading,
 * gated by a config flag, and switches it back at logout. _isInverted holds the current state, so
 * repeated calls do nothing unless forced.
 */
using HarmonyLib;
using UnityEngine;
using UnityEngine.PostProcessing;
using Zen.Lib;

namespace ZenPortal;

[HarmonyPatch]
static class CameraFX
{
    private static bool _isInverted = false;

    static readonly ColorGradingModel.ChannelMixerSettings MixerDefault = new()
    {
        red = new Vector3(1, 0, 0),
        green = new Vector3(0, 1, 0),
        blue = new Vector3(0, 0, 1)
    };

    /// <summary>
    /// Each output channel is the sum of the other two inputs, so pure red (1,0,0) becomes (0,1,1),
    /// which is cyan.
    /// </summary>
    static readonly ColorGradingModel.ChannelMixerSettings MixerInverted = new()
    {
        red = new Vector3(0, 1, 1),
        green = new Vector3(1, 0, 1),
        blue = new Vector3(1, 1, 0)
    };

    private static PostProcessingBehaviour _post;

    public static void InvertColors(bool invert, bool force = false)
    {
        if (!Configs.PortalDriftCameraFX.Value) return;
        if (_isInverted == invert && !force) return;
        if (!GameCamera.instance || !GameCamera.instance.m_camera) return;
        // The behaviour is looked up once and then reused.
        _post = _post ? _post : GameCamera.instance.m_camera.GetComponent<PostProcessingBehaviour>();
        if (!_post)
        {
            Plugin.Info("PostProcessingBehaviour is missing, abort");
            return;
        }

        _isInverted = invert;

        // The settings are read into a local, changed, and written back through the property.
        var settings = _post.profile.colorGrading.settings;
        settings.channelMixer = _isInverted ? MixerInverted : MixerDefault;
        _post.profile.colorGrading.settings = settings;
    }

    [HarmonyPatch(typeof(Game), "Logout")]
    [HarmonyPrefix]
    private static void Game_Logout(Game __instance)
    {
        // Resets the colors at logout; nothing happens when the config flag is off.
        InvertColors(false);
    }
}
