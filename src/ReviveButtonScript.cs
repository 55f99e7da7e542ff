/*
 * Runs the revive button's countdown. On enable, the button pulses once per second six times and
 * shows 5, 4, 3, 2, 1, 0, then 0 again. After that it shrinks for half a second and hides itself,
 * about 6.5 s in all. The sequence is stored so OnDisable can stop it.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;

public class ReviveButtonScript : MonoBehaviour {

    public GameObject text;
    private Sequence countdown;
    private void OnEnable()
    {
        int time = 5;
        text.GetComponent<TextMeshProUGUI>().SetText("" + time);
        transform.localScale = new Vector3(1.5f, 1.5f, 1f);

        Sequence pulse = DOTween.Sequence();
        pulse.Append(transform.DOScale(1.3f, 0.5f).SetEase(Ease.InOutSine));
        pulse.Append(transform.DOScale(1.5f, 0.5f).SetEase(Ease.InOutSine));
        pulse.AppendCallback(() => { 
            // Clamped at 0, so the sixth pulse shows 0 again rather than -1.
            if (time > 0)
                time--;
            text.GetComponent<TextMeshProUGUI>().SetText("" + time);
        });
        pulse.SetLoops(6);
        
        countdown = DOTween.Sequence();
        countdown.Append(pulse);
        countdown.Append(transform.DOScale(0f, 0.5f));
        countdown.AppendCallback(() => { gameObject.SetActive(false); });
        countdown.Play();
        
        
    }

    private void OnDisable()
    {
        gameObject.SetActive(false);
        // Stops this button's countdown only, so showing it again starts a fresh one.
        countdown.Kill();
    }
}
