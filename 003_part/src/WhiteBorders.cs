/*
 * Each frame activates the two side quads and places each so its inner edge meets a centered area
 * whose width is TargetAspectRatio times the quad's height scale.
 */
using UnityEngine;

public class WhiteBorders : MonoBehaviour
{
    public Transform LeftQuad;
    public Transform RightQuad;

    public float TargetAspectRatio = 0.75f;

    protected virtual void Update()
    {
        if (LeftQuad != null)
        {
            LeftQuad.gameObject.SetActive(true);
            // The center sits half of target width plus quad width out: ratio 0.75 with scale 4 ×
            // 10 gives -(7.5 + 4) / 2 = -5.75, putting the inner edge at -3.75.
            LeftQuad.localPosition = new Vector3(-(TargetAspectRatio * LeftQuad.localScale.y + LeftQuad.localScale.x) * 0.5f, LeftQuad.localPosition.y, LeftQuad.localPosition.z);
        }

        if (RightQuad != null)
        {
            RightQuad.gameObject.SetActive(true);
            RightQuad.localPosition = new Vector3((TargetAspectRatio * RightQuad.localScale.y + RightQuad.localScale.x) * 0.5f, RightQuad.localPosition.y, RightQuad.localPosition.z);
        }
    }
}
