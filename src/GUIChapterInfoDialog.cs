using TMPro;

/// <summary>
/// The quest dialog: its header and the name of the quest the main player is doing (nothing when
/// none). Registers itself with the GUIManager.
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
}
