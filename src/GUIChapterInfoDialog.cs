using TMPro;

/// <summary>
/// The quest dialog: its header and the name of the quest the main player is doing (nothing when
/// none); its claim button takes a finished quest's reward. Registers itself with the GUIManager.
/// </summary>
public class GUIChapterInfoDialog : GUIElement
{
    private TextMeshProUGUI _header;
    private TextMeshProUGUI _quest;

    protected override void Awake()
    {
        base.Awake();
        _header = transform.Find("Dialog/Header/Text/Text").GetComponent<TextMeshProUGUI>();
        _quest = transform.Find("Dialog/Content/Text/Text").GetComponent<TextMeshProUGUI>();
        _GUIManager.setChapterInfoDialog(this);
    }

    public override void show(bool addToPopUpOpen = true)
    {
        base.show(addToPopUpOpen);
        _header.text = TextModel.findByNameAndReplaceLbs(TID.TID_QUEST_INFO_DIALOG_HEADER);
        Quest quest = Singleton<DataPersistent>.Instance.getMainPlayer().getChapterPerArea().getQuestSys().getCurQuest();
        _quest.text = quest == null ? string.Empty : quest.getName();
    }

    /// <summary>The claim button: a finished quest's reward (AreaQuestSys), then the next quest shows; else a message.</summary>
    public void clickInClaim()
    {
        AreaQuestSys quests = Singleton<DataPersistent>.Instance.getMainPlayer().getChapterPerArea().getQuestSys();
        if (!quests.isThereAnyQuestToClaim())
        {
            Singleton<BothGUIManager>.Instance.showMessage(TID.TID_QUEST_MSG_FINISH_TO_CLAIM, UnityEngine.Color.red);
            return;
        }
        quests.claimQuestReward();
        show();
    }
}
