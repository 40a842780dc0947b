using UnityEngine;

/// <summary>
/// A spinning "loading" image: show() turns it on (after delay seconds when given) and it turns while on;
/// hide() turns it off and drops a show still waiting.
/// </summary>
public class LoadingImg : MonoBehaviour
{
    public float _degreesPerSecond = 360f;

    public void show(float delay = 0f)
    {
        CancelInvoke("showNow");
        if (delay <= 0f)
        {
            showNow();
        }
        else
        {
            Invoke("showNow", delay);
        }
    }

    private void showNow()
    {
        gameObject.SetActive(true);
    }

    public void hide()
    {
        CancelInvoke("showNow");
        gameObject.SetActive(false);
    }

    public void Update()
    {
        Vector3 angles = transform.localEulerAngles;
        transform.localEulerAngles = new Vector3(angles.x, angles.y, angles.z - _degreesPerSecond * Time.deltaTime);
    }
}
