using UnityEngine;
using Cocos2D;

/// <summary>
/// The actions that mark a selected building: a short hop, a short swell and an endless fade
/// between light and dark. Each call makes new actions, since one action drives one target.
/// </summary>
public static class ActionAnimLibrary
{
    private const float HOP = 0.05f;
    private const float STEP_TIME = 0.1f;
    private const float SWELL = 1.1f;
    private const float DARK = 0.7f;
    private const float FADE_TIME = 0.5f;

    /// <summary>Up by HOP world units and back down again.</summary>
    public static CCSequence selectUpDownAction()
    {
        return new CCSequence(new CCMoveBy(STEP_TIME, Vector3.up * HOP), new CCMoveBy(STEP_TIME, Vector3.down * HOP));
    }

    /// <summary>Tints to dark grey and back to white, for ever.</summary>
    public static CCRepeatForever selectLightDarkAction()
    {
        return new CCRepeatForever(new CCSequence(new CCTintTo(FADE_TIME, DARK, DARK, DARK), new CCTintTo(FADE_TIME, 1f, 1f, 1f)));
    }

    /// <summary>Swells to SWELL times its size and back to 1.</summary>
    public static CCSequence selectScaleUpDownAction()
    {
        return new CCSequence(new CCScaleTo(STEP_TIME, SWELL), new CCScaleTo(STEP_TIME, 1f));
    }
}
