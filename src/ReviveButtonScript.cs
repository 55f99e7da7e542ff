using DG.Tweening;
using TMPro;
using UnityEngine;

/// <summary>
/// Counts the revive offer down from 5 while the button pulses, then shrinks and hides it.
/// </summary>
public class ReviveButtonScript : MonoBehaviour {

    public GameObject text;
    private Sequence s2;
    private void OnEnable()
    {
        int time = 5;
        text.GetComponent<TextMeshProUGUI>().SetText("" + time);
        transform.localScale = new Vector3(1.5f, 1.5f, 1f);

        Sequence s1 = DOTween.Sequence();
        s1.Append(transform.DOScale(1.3f, 0.5f).SetEase(Ease.InOutSine));
        s1.Append(transform.DOScale(1.5f, 0.5f).SetEase(Ease.InOutSine));
        // Runs once per one-second pulse; six loops take it from 5 to 0, and the check keeps it
        // from going below 0.
        s1.AppendCallback(() => { 
            if (time > 0)
                time--;
            text.GetComponent<TextMeshProUGUI>().SetText("" + time);
        });
        // Six one-second loops plus the 0.5 s shrink keep the button up about 6.5 seconds.
        s1.SetLoops(6);
        
        s2 = DOTween.Sequence();
        s2.Append(s1);
        s2.Append(transform.DOScale(0f, 0.5f));
        s2.AppendCallback(() => { gameObject.SetActive(false); });
        s2.Play();
        
        
    }

    private void OnDisable()
    {
        gameObject.SetActive(false);
        // Stops this button's countdown only, so showing it again starts a fresh one.
        s2.Kill();
    }
}
