/*
 * Acts as a scene-wide hub for shared GUI: it routes alert text to a registered alert manager,
 * queues confirmation dialogs, and finds extra GUI elements by enum or by GameObject name. The
 * alert manager and the dialog are not looked up here; other components hand them in through
 * setAlertMessages and setConfirmationDialog, and until then show calls are dropped. Awake builds
 * the alert-message pool that GUIAlertMessageManager draws from. It also hooks both scene-loading
 * events so on-screen alerts are cleared when a map or battle map starts loading.
 */
using System.Collections.Generic;
using UnityEngine;

public class BothGUIManager : Singleton<BothGUIManager>
{
    /// <summary>
    /// Values with a dedicated inspector reference; each one maps to one of the three GameObject
    /// fields below in getOtherGUIByName.
    /// </summary>
    public enum GUIElements
    {
        GUIArrowScreen,
        GUIArrowWorld,
        HandSpell
    }
    [Header("Event System")]
    public GUIEventSystem _eventSystem;


    [Header("Others")]
    public Transform _poolGUIContainer;
    public GameObject _prefabAlertMessages;

    private GUIAlertMessageManager _alertMessages;
    /// <summary>
    /// Elements registered through addGUIElement, searched in insertion order by GameObject name.
    /// </summary>
    private List<GUIElement> _otherGui;

    private GUIConfirmationDialog _confirDialog;

    /// <summary>
    /// Dialog data waiting for the visible dialog to close; only the latest request is kept, so a
    /// second call while the dialog is open replaces the first.
    /// </summary>
    private GUIConfirmationDialogInfo _newData;


    [Header("Adicional elements")]
    public GameObject _arrowScreen;
    public GameObject _arrowWorld;
    public GameObject _handSpell;


    /// <summary>
    /// The pool must exist before any alert is added, because GUIAlertMessageManager.addMessage
    /// takes its instances from it.
    /// </summary>
    private void Awake()
    {
        _otherGui = new List<GUIElement>();
        initGUIPools();
        Singleton<SceneManager>.Instance.OnMapSceneStartLoading += HandleOnMapSceneStartLoading;
        Singleton<SceneManager>.Instance.OnBattleMapSceneStartLoading += HandleOnMapSceneStartLoading;

    }

    void HandleOnMapSceneStartLoading(IScene oldScene, IScene newScene)
    {
        clearAllMsgs();
    }

    private void initGUIPools()
    {
        PoolSystem.initGUIMessagesPrefabPool(_prefabAlertMessages, _poolGUIContainer);
    }


    //Alert Messages
    public void showMessage(string text, Color color)
    {
        if (_alertMessages != null)
        {
            _alertMessages.addMessage(text, color);
        }
    }
    /// <summary>
    /// replaceLbs is read as alternating label/value pairs, e.g. ("x","5","y","7") becomes the
    /// pairs x→5 and y→7. TextModel substitutes them into the text found for tidText; with no
    /// extras an empty pair array is passed.
    /// </summary>
    public void showMessage(TID tidText, Color color, params string[] replaceLbs)
    {
        if (_alertMessages != null)
        {
            KeyValuePair<string, string>[] replaseLabels = new KeyValuePair<string, string>[0];
            if (replaceLbs.Length > 0)
            {
                replaseLabels = new KeyValuePair<string, string>[replaceLbs.Length / 2];
                for (int i = 0; i < replaceLbs.Length; i += 2)
                {
                    replaseLabels[i / 2] = new KeyValuePair<string, string>(replaceLbs[i], replaceLbs[i + 1]);
                }
            }
            string text = TextModel.findByNameAndReplaceLbs(tidText, replaseLabels);
            _alertMessages.addMessage(text, color);
        }
    }

    /// <summary>
    /// While a dialog is showing, the request is parked in _newData and the replay is hooked to
    /// OnHide; removing before adding keeps at most one subscription however many requests arrive.
    /// </summary>
    public void showConfirmationDialog(GUIConfirmationDialogInfo data)
    {
        if (_confirDialog != null)
        {
            if (_confirDialog.isVisible())
            {
                _newData = data;
                _confirDialog.OnHide -= showConfirmationDialogDelayed;
                _confirDialog.OnHide += showConfirmationDialogDelayed;
            }
            else
            {
                _confirDialog.open(data);
            }
        }
        else
        {
            Debug.Log("confirmation dialog disable");
        }
    }
    /// <summary>
    /// Unsubscribes first so the replay does not fire again on later hides, then reissues the
    /// parked request through showConfirmationDialog, which parks it again if the dialog still
    /// reports visible.
    /// </summary>
    public void showConfirmationDialogDelayed()
    {
        _confirDialog.OnHide -= showConfirmationDialogDelayed;
        showConfirmationDialog(_newData);
    }



    //Other GUIs

    public void showOtherGUIByName(string name, bool show)
    {

        // Only the first element whose GameObject name matches is shown or hidden; a name with no
        // match changes nothing.
        for (int i = 0; i < _otherGui.Count; i++)
        {
            if (_otherGui[i].name == name)
            {
                if (show)
                {
                    _otherGui[i].show(true);
                }
                else
                {
                    _otherGui[i].hide();
                }
                return;
            }
        }
        return;
    }

    /// <summary>
    /// Every defined GUIElements value has its own case, so the default name lookup is reached only
    /// for integers cast outside the enum, using the value's ToString text.
    /// </summary>
    public GameObject getOtherGUIByName(GUIElements element)
    {
        switch (element)
        {
            case GUIElements.GUIArrowScreen:
                return _arrowScreen;
            case GUIElements.GUIArrowWorld:
                return _arrowWorld;
            case GUIElements.HandSpell:
                return this._handSpell;
            default:
            {
                GUIElement e = getOtherGUIByName(element.ToString());
                if(e == null)
                {
                    return null;
                }
                return e.gameObject;
            }
        }
       
        
    }

    /// <summary>
    /// Returns the first element whose GameObject name equals name, or null when none matches.
    /// </summary>
    public GUIElement getOtherGUIByName(string name)
    {
        for (int i = 0; i < _otherGui.Count; i++)
        {
            if (_otherGui[i].name == name)
            {
                return _otherGui[i];
            }
        }
        return null;
    }


    /// <summary>
    /// Called from GUIAlertMessageManager.Start; before that, both showMessage overloads do
    /// nothing.
    /// </summary>
    public void setAlertMessages(GUIAlertMessageManager alertMessages)
    {
        this._alertMessages = alertMessages;
    }


    private void clearAllMsgs()
    {
        _alertMessages.clearAllMessages();
    }

    public GUIConfirmationDialog getConfirmationDialog()
    {
        return _confirDialog;
    }

    public void setConfirmationDialog(GUIConfirmationDialog confirDialog)
    {
        _confirDialog = confirDialog;
    }



    /// <summary>
    /// No duplicate check: re-adding an element leaves two entries, and lookups stop at the earlier
    /// one.
    /// </summary>
    public void addGUIElement(GUIElement element)
    {
        _otherGui.Add(element);
    }

    public GUIEventSystem getEventSystem()
    {
        return _eventSystem;
    }

    private void OnDestroy()
    {
        // Unsubscription is skipped while a reload is under way or the application is quitting;
        // otherwise both handlers added in Awake are removed.
        if (GarnoVik.Loading.StartGameFlow.reLoading)
            return;

        if(GameApplication.quitting)
            return;

        var sceneManager = Singleton<SceneManager>.Instance;
        sceneManager.OnMapSceneStartLoading -= HandleOnMapSceneStartLoading;
        sceneManager.OnBattleMapSceneStartLoading -= HandleOnMapSceneStartLoading;
    }
}
