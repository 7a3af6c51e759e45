/*
 * Holds the profile being edited for the next world and attaches a copy of it to a GameConfig when
 * BindCurrent is called, after which the editable profile resets to config values. Every getter
 * hands out a clone, so callers can never change a stored profile.
 */
using Candide.CandideUI;
using CandideServer.Game;
using System.Runtime.CompilerServices;
using static Worldwright.I18n;
using Worldwright.Configuration;

namespace Worldwright.Features;

internal static class WorldwrightWorldOptions
{
    /// <summary>
    /// ConditionalWeakTable keeps an entry only while its GameConfig is otherwise reachable.
    /// </summary>
    private static readonly ConditionalWeakTable<GameConfig, WorldwrightProfile> Profiles = new();
    private static WorldwrightProfile _currentProfile;
    private static WorldwrightProfile _lastBoundProfile;

    public static WorldwrightProfile CurrentProfile
    {
        get
        {
            _currentProfile ??= WorldwrightProfile.FromConfig();
            return _currentProfile;
        }
    }

    public static void SetCurrent(WorldwrightProfile profile)
    {
        _currentProfile = profile?.Clone() ?? WorldwrightProfile.FromConfig();
    }

    public static void ResetCurrent()
    {
        _currentProfile = WorldwrightProfile.FromConfig();
    }

    public static void BindCurrent(GameConfig config)
    {
        if (config == null)
        {
            return;
        }

        _lastBoundProfile = CurrentProfile.Clone();
        // Remove comes first because Add throws if the config already has an entry, so binding the
        // same config again replaces its profile.
        Profiles.Remove(config);
        Profiles.Add(config, _lastBoundProfile.Clone());
        ResetCurrent();
    }

    public static WorldwrightProfile LastBoundProfile => _lastBoundProfile?.Clone();

    public static WorldwrightProfile Get(GameConfig config)
    {
        return TryGet(config, out var profile) ? profile : WorldwrightProfile.FromConfig();
    }

    public static bool TryGet(GameConfig config, out WorldwrightProfile profile)
    {
        if (config != null && Profiles.TryGetValue(config, out profile))
        {
            profile = profile.Clone();
            return true;
        }

        profile = null;
        return false;
    }
}
