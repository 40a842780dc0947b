// The social part of the scene: the chat ("Chat" in the HUD, found by name by the tutorial), the clan dialog, the
// troop donation dialog, the league promotion pop-up and the HUD button that opens the clan dialog. The scroll lists
// hold a fixed pool of rows (the content's children), as the scene's prefabs do.
using UnityEngine;
using UnityEngine.UI;

public static partial class Scene
{
    static partial void BuildSocial()
    {
        // The HUD transform is passed as the last argument to Make for the chat; ClanDialog,
        // DonateTroopDialog and RankDialog pass none.
        Make("Chat", typeof(GUIChat), c =>
        {
            var chat = c.GetComponent<GUIChat>();
            chat._fullSize = 900;
            chat._halfSize = 400;
            // The small list gets 8 pooled rows (Msg0..Msg7) and no listeners. Only the full list
            // below is wired to the chat.
            Scroll(c, "Content/ChatContentSmall", "Msg", 8, typeof(GUIChatSimpleMessage));
            // 10 rows, Msg0..Msg9, each given a GUIChatFullMessage by Scroll; the loop below reads
            // those components back.
            var full = Scroll(c, "Content/ChatContentFull", "Msg", 10, typeof(GUIChatFullMessage));
            full.onUpdateElement.AddListener(chat.moveScroll);
            full.onValueChanged.AddListener(chat.onScrollMove);
            // Runs once, at build time, over the pooled rows. Each lambda captures its own row's
            // message, so a click reports the row that was pressed.
            foreach (Transform row in full.content)
            {
                var message = row.GetComponent<GUIChatFullMessage>();
                // OnClick needs a Button already on the row. Without one, GetComponent gives null
                // and adding the listener throws.
                OnClick(row.gameObject, () => chat.clickInChatElement(message));
            }
            Click(c, "Content/ChatBg/ReduceChat", chat.clickInDownArrowButton);
            Click(c, "Content/EnableArea", chat.clickInHalfArea);
            Click(c, "Content/SendButton", chat.clickInSend);
            Click(c, "Content/ChatBg/GlobalChat", () => chat.clickInGlobalChat());
            Click(c, "Content/ChatBg/ClanChat", () => chat.clickInClanChat());
            // The bubble's component is added here, and its three buttons are wired to the bubble,
            // not to the chat.
            var bubble = c.transform.Find("Content/GUIChatBubble").gameObject.AddComponent<GUIChatBubble>();
            Click(bubble.gameObject, "ViewInMap", bubble.clickInViewInMap);
            Click(bubble.gameObject, "ViewClan", bubble.clickInViewClan);
            Click(bubble.gameObject, "Donate", bubble.clickInDonate);
            for (int i = 1; i <= 3; i++)
            {
                // Copies the loop counter. A C# for-loop variable is shared across iterations, so
                // without the copy every listener would pass 4 instead of 1, 2 or 3.
                int pos = i;
                // The TextMeshProUGUI on Position1/Text..Position3/Text is added before that
                // position's click is wired.
                bubble.transform.Find("Position" + i + "/Text").gameObject.AddComponent<TMPro.TextMeshProUGUI>();
                Click(bubble.gameObject, "Position" + i, () => bubble.clickInPos(pos));
            }
        }, GameObject.Find("GUIManager/HUD").transform);

        Make("ClanDialog", typeof(GUIClanDialog), c =>
        {
            var dialog = c.GetComponent<GUIClanDialog>();
            Click(c, "Dialog/CloseButton", dialog.hide);
            Click(c, "Dialog/Tabs/MyClanTab", dialog.clickInMyClanTab);
            Click(c, "Dialog/Tabs/SearchTab", dialog.clickInSearchTab);

            var info = c.transform.Find("Dialog/Content/ClanInfoTab").gameObject.AddComponent<GUIClanInfoTab>();
            // Same pooled-row pattern as the chat: Member0..Member9 with GUIClanUserInfo.
            // onUpdateElement goes to the tab's updateUserInfo, and scrolling goes to
            // onScrollMove.
            var members = Scroll(info.gameObject, "Bot/Scroll", "Member", 10, typeof(GUIClanUserInfo));
            members.onUpdateElement.AddListener(info.updateUserInfo);
            members.onValueChanged.AddListener(info.onScrollMove);
            foreach (Transform row in members.content)
            {
                var member = row.GetComponent<GUIClanUserInfo>();
                // Clicks call the row component's own click, unlike the chat rows, which go
                // through the chat.
                OnClick(row.gameObject, member.click);
            }
            // JoinButton gets a UIButton component before its Click wiring; the Leave and settings
            // buttons get none.
            info.transform.Find("Top/Data/DescAndButtons/JoinButton").gameObject.AddComponent<UIButton>();
            Click(info.gameObject, "Top/Data/DescAndButtons/JoinButton", info.clickInJoinClan);
            Click(info.gameObject, "Top/Data/DescAndButtons/LeaveButton", info.clickInLeaveClan);
            Click(info.gameObject, "Top/Data/DescAndButtons/ClanSettingButton", info.clickInClanSettings);
            Click(info.gameObject, "Top/BackButton", info.clickInBack);
            var menu = info.transform.Find("Bot/PlayerInfoMenu").gameObject.AddComponent<GUIPlayerInfoMenu>();
            Click(menu.gameObject, "ViewInMap", menu.clickInViewInMap);
            Click(menu.gameObject, "Donate", menu.clickInDonate);
            Click(menu.gameObject, "Promote", menu.clickInPromote);
            Click(menu.gameObject, "Demote", menu.clickInDemote);
            Click(menu.gameObject, "KickOut", menu.clickInKickOut);

            var search = c.transform.Find("Dialog/Content/SearchClanTab").gameObject.AddComponent<GUISearchClanTab>();
            // Clan0..Clan9 with GUIClanInfoElement. Unlike the other two lists, no scroll
            // listeners are added here.
            var clans = Scroll(search.gameObject, "Bot/Scroll", "Clan", 10, typeof(GUIClanInfoElement));
            foreach (Transform row in clans.content)
            {
                var clan = row.GetComponent<GUIClanInfoElement>();
                OnClick(row.gameObject, clan.click);
            }
            Click(search.gameObject, "Top/SearchButton", search.clickInSearch);
        });

        Make("DonateTroopDialog", typeof(GUIDonateTroopDialog), c =>
        {
            var dialog = c.GetComponent<GUIDonateTroopDialog>();
            Click(c, "Dialog/CloseButton", dialog.hide);
            Click(c, "Dialog/Content/Bot/DonationData/SendButton", dialog.clickInSend);
        });

        // The GUI element named RankDialog (GUIManager.Dialogs), which the clan tab's View in map hides; no class of its own.
        Make("RankDialog", typeof(GUIDialog));

        // Parented under BothGUIManager, not under the HUD.
        Make("PromotionDialog", typeof(GUIPromotionDialog), c =>
            Click(c, "Dialog/Content/OkButton", c.GetComponent<GUIPromotionDialog>().clickInOk), GameObject.Find("BothGUIManager").transform);

        // The HUD's clan button (its onClick opens the dialog by name, as the scene's persistent listener does).
        Make("ClanButton", typeof(Button), c => OnClick(c, () => Object.FindObjectOfType<GUIManager>().openDialog("ClanDialog")),
            GameObject.Find("GUIManager/HUD/Counters/RightTopCounters").transform);
    }

    /// <summary>
    /// Adds a runtime listener to the Button already on go; it does not create a Button.
    /// </summary>
    static void OnClick(GameObject go, UnityEngine.Events.UnityAction action) => go.GetComponent<Button>().onClick.AddListener(action);

    // A scroll list at path with a pool of rows (name0, name1, ...) holding the row's component.
    static UIInfiniteScroll Scroll(GameObject root, string path, string rowName, int rows, System.Type row)
    {
        // Transform.Find returns null for a missing path, so a wrong path or row name throws here.
        var scroll = root.transform.Find(path).gameObject.AddComponent<UIInfiniteScroll>();
        // The scroll object's own Content child becomes its content, so path must name the scroll,
        // not its Content.
        scroll.content = scroll.transform.Find("Content").gameObject.AddComponent<RectTransform>();
        // Row names are rowName plus a 0-based index: rows 3 with "Msg" means Msg0, Msg1 and Msg2,
        // and each must already exist under Content.
        for (int i = 0; i < rows; i++) scroll.content.Find(rowName + i).gameObject.AddComponent(row);
        return scroll;
    }
}
