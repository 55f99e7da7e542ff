/*
 * Sets floor parts swinging back and forth about their vertical axis forever, using DOTween. At
 * Start, each part in movingParts gets its own looping sequence that turns to an offset angle over
 * one second and back to its starting angle over the next. The type value picks the swing: 1 turns
 * 30 degrees one way, 2 turns 40 degrees the other. Any other value leaves the parts still. Both
 * target angles are read once at Start, so the swing always returns to the rotation the part had
 * then.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class MovingObject : MonoBehaviour {

    public List<GameObject> movingParts;
    
	// Use this for initialization
    public int type = 1;
	void Start () {

        if (type == 1)
        {
            foreach (var obj in movingParts)
            {
                Sequence s = DOTween.Sequence();
                s.Append(obj.transform.DOLocalRotate(
                    new Vector3(obj.transform.localEulerAngles.x,
                        obj.transform.localEulerAngles.y - 30f,
                        obj.transform.localEulerAngles.z), 1f, RotateMode.FastBeyond360));
                s.Append(obj.transform.DOLocalRotate(
                    new Vector3(obj.transform.localEulerAngles.x,
                        obj.transform.localEulerAngles.y,
                        obj.transform.localEulerAngles.z), 1f, RotateMode.FastBeyond360));
                // A loop count of -1 repeats the two-second swing until the tween is killed.
                s.SetLoops(-1);
                s.Play();   
            }
        }
        else if(type == 2)
        {
            foreach (var obj in movingParts)
            {
                Sequence s = DOTween.Sequence();
                s.Append(obj.transform.DOLocalRotate(
                    new Vector3(obj.transform.localEulerAngles.x,
                        obj.transform.localEulerAngles.y + 40f,
                        obj.transform.localEulerAngles.z), 1f, RotateMode.FastBeyond360));
                s.Append(obj.transform.DOLocalRotate(
                    new Vector3(obj.transform.localEulerAngles.x,
                        obj.transform.localEulerAngles.y,
                        obj.transform.localEulerAngles.z), 1f, RotateMode.FastBeyond360));
                s.SetLoops(-1);
                s.Play();   
            }
            
        }
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}
}
