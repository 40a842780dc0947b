/*
 * Shows one honor payout row: the rank range and the honor amount from a HonorPayoutModel, with
 * the background tinted to mark the selected row.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
public class GUIHonorPayoutInfo: MonoBehaviour
{
    public void init(HonorPayoutModel model)
    {
        TextMeshProUGUI position = transform.Find("Pos").GetComponent<TextMeshProUGUI>();
        int from = model.RankFrom;
        int to = model.RankTo;
        // Equal bounds show a single rank; otherwise both are shown as a range, so 4 and 10 give
        // "4-10".
        if (from == to)
            position.text = from.ToString();
        else
            position.text = from + "-" + to;


        position = transform.Find("HonorAmount").GetComponent<TextMeshProUGUI>();

        position.text = model.HonorPayout.ToString();
    }
    public void updateData(bool selected = false)
    {
        if (selected)
            transform.Find("BG").GetComponent<Image>().color = Color.gray;
        else
            transform.Find("BG").GetComponent<Image>().color = Color.white;

    }

}
