/*
 * Teleport button that stays visible only while the main player's teleport is active, with a
 * looping arrow hint driven by Cocos2D actions. The teleport is captured when the main player
 * loads, and each of its state changes reruns the scene-load check. Clicking opens a two-button
 * confirmation, and accepting it runs the teleport and hides the arrow.
 */
using UnityEngine;
using GarnoVik.Loading;


using Cocos2D;

//GUITeleportButton
public class GUITeleportButton : GUISceneActivation
{
    [Header("Arrow vars")]
    public float _duration;
    public float _distance;
    private Teleport _teleport;
    private Transform _arrow;
    private Vector3 _initialPos;

    protected override void Awake()
    {
        base.Awake();
        Singleton<DataPersistent>.Instance.OnPlayerWasLoaded += onPlayerLoad;

        _arrow = transform.Find("Arrow");
        // The arrow's world position is saved once, and every hide or restart puts the arrow back
        // here.
        _initialPos = _arrow.transform.position;
    }

    public override void sceneLoaded()
    {
        base.sceneLoaded();

        if (gameObject.activeSelf)
        {
            gameObject.SetActive(Singleton<DataPersistent>.Instance.getMainPlayer().getTeleport().isActive());
        }

        // The arrow needs both a visible button and a captured teleport; in every other case it is
        // hidden.
        if (gameObject.activeSelf)
        {
            if (_teleport != null)
            {
                checkAndShowArrow(true);
            }
            else
            {
                checkAndShowArrow(false);
            }
        }
        else
        {
            checkAndShowArrow(false);
        }
    }

    private void checkAndShowArrow(bool show)
    {
        if (show)
        {
            if (_teleport != null)
            {
                if (!_arrow.gameObject.activeSelf)
                {
                    _arrow.gameObject.SetActive(true);
                }

                // The arrow moves down-left by the distance scaled by its world scale, then moves
                // back to the start, forever. For example, a distance of 10 at scale 0.5 gives a
                // move of (-5, -5).
                CCMoveBy _arrowAction = new CCMoveBy(_duration, -Vector2.one * _distance * _arrow.lossyScale.x);
                CCFiniteTimeAction _arrowAction2 = new CCMoveTo(_duration, _initialPos);

                CCSequence _arrowSecuence = new CCSequence(_arrowAction, _arrowAction2);
                CCRepeatForever _arrowRepeat = new CCRepeatForever(_arrowSecuence);

                // Earlier actions are removed and the arrow is put back at its start point, so
                // showing twice keeps a single looping action on the arrow.
                Singleton<CCActionManager>.Instance.RemoveAllActionsFromTarget(_arrow);
                _arrow.transform.position = _initialPos;
                Singleton<CCActionManager>.Instance.AddAction(_arrowRepeat, _arrow, false);
            }
            else
            {
                // When there is no teleport, a request to show the arrow falls back to hiding it.
                checkAndShowArrow(false);
            }
        }
        else
        {
            _arrow.transform.position = _initialPos;
            Singleton<CCActionManager>.Instance.RemoveAllActionsFromTarget(_arrow);
            if (_arrow.gameObject.activeSelf)
            {
                _arrow.gameObject.SetActive(false);
            }
        }
    }

    public void onClick()
    {
        Player player = Singleton<DataPersistent>.Instance.getMainPlayer();
        Teleport teleport = player.getTeleport();

        GUIConfirmationDialogInfo newConfirmationDialog = new GUIConfirmationDialogInfo();

        newConfirmationDialog.headerText = TID.TID_CONFIRMATION_TELEPORT_HEADER;
        newConfirmationDialog.mainText = TID.TID_CONFIRMATION_TELEPORT;
        newConfirmationDialog.oneButton = false;
        // The teleport only happens through this accept callback; closing the dialog any other way
        // does nothing here.
        newConfirmationDialog.acceptMethod = confirmTeleport;

        Singleton<BothGUIManager>.Instance.showConfirmationDialog(newConfirmationDialog);
    }

    private void confirmTeleport()
    {
        if (ActionConstraints.checkCanTeleport(_teleport, true))
        {
            _teleport.teleport();
            checkAndShowArrow(false);
        }
    }

    private void onPlayerLoad(Player p, bool mainP)
    {
        if (mainP)
        {
            // Unsubscribing from the previous teleport keeps repeated main-player loads from
            // leaving handlers on old objects.
            if (_teleport != null)
                _teleport.OnStateChanged -= handleOnStateChanged;
            _teleport = p.getTeleport();
            _teleport.OnStateChanged += handleOnStateChanged;
            checkAndShowArrow(true);
        }
    }

    private void handleOnStateChanged(bool active)
    {
        // Reuses the scene-load check so that visibility and the arrow follow the new teleport
        // state.
        sceneLoaded();
    }

    protected override void OnDestroy()
    {
        // During a reload or quit, the base cleanup and both unsubscriptions are skipped.
        if (StartGameFlow.reLoading || GameApplication.quitting)
        {
            return;
        }
        base.OnDestroy();
        Singleton<DataPersistent>.Instance.OnPlayerWasLoaded -= onPlayerLoad;
        if (_teleport != null)
            _teleport.OnStateChanged -= handleOnStateChanged;
    }
}
