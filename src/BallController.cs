/*
 * Drives the player ball. It keeps the ball on one vertical line, bounces it off floor pieces,
 * smashes through a floor after a streak of falls, and reports score, death and level end to
 * GameManager. Trigger entries while falling raise stackCount, and the next counted collision
 * reads that value to choose between smash, bounce and death. A half-second cooldown, shared by
 * Update and OnCollisionEnter, stops one landing from counting twice. Each counted bounce places a
 * pooled splash mark and particle at the point under the ball.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public class BallController : MonoBehaviour
{
    public static BallController instance;
    Rigidbody rb;
    private Vector3 initpos;
    /// <summary>
    /// Number of score triggers passed since the last landing. Once it is above 2, the next landing
    /// smashes the floor instead of bouncing.
    /// </summary>
    public int stackCount;
    int floorsPassed;
    public Animation jumpAnim;
    public List<SplashyAnim> splashyAnims;
    public List<ParticleSystem> splashyParticles;
    private Material mat;
    
    public AudioSource audioSource;
    public AudioClip bounceSound;
    /// <summary>
    /// Seconds since the last counted collision. Starting at 5 lets the very first landing count.
    /// </summary>
    private float hitCounter = 5f;
    private bool logIdentifier;
    private int splashyAnimIndex;
    private ParticleSystem splashyParticle;

    public bool active = true;
    
    // Use this for initialization
    void Start()
    {
        if (logIdentifier)
        {
            Debug.Log(Application.identifier);
        }
        instance = this;
        rb = GetComponent<Rigidbody>();
        mat = GetComponent<MeshRenderer>().sharedMaterial;
        initpos = transform.localPosition;
    }

    private void Update()
    {
        hitCounter += Time.deltaTime;
    }

    private void FixedUpdate()
    {
        // Resetting x and z to the start position every physics step leaves the ball only vertical
        // motion.
        transform.localPosition = new Vector3(initpos.x, transform.localPosition.y, initpos.z);
        if (!active)
            rb.velocity = Vector3.zero;
    }

    void OnCollisionEnter(Collision other)
    {
        if (other.gameObject.tag == "end")
        {
            UnParentSplashyAnims();
            GameManager.instance.levelUp();
            return;
        }

        // Contacts within 0.5 s of the last counted one are ignored, so a landing that touches
        // several colliders bounces only once.
        if (hitCounter < 0.5f)
            return;
        hitCounter = 0f;
 
        ContactPoint contact = other.contacts[0];
        Vector3 pos = contact.point;
        // The ball is lifted to sit half a unit above the contact point, which is the same offset
        // PlaySplashyAnim subtracts to find the point under it.
        transform.localPosition = new Vector3(initpos.x, pos.y + 0.5f, initpos.z);
        bool smashed = false;

        // This is checked before the tag, so a streak smashes even a death piece. For example,
        // passing three score triggers leaves stackCount at 3, and the next landing smashes.
        if (stackCount > 2)
        {
            smashed = true;
            stackCount = 0;
            // Every sibling of the hit piece takes the ball's colour. Score triggers are detached
            // so they stay behind when the parent floor shrinks and is deactivated.
            for (int i = other.transform.parent.childCount - 1; i >= 0; i--)
            {
                other.transform.parent.GetChild(i).GetComponent<MeshRenderer>().material.color = GetComponent<MeshRenderer>().material.color;
                if (other.transform.parent.GetChild(i).tag == "scoreTrigger")
                {
                    other.transform.parent.GetChild(i).parent = null;
                }
            }
            
            Sequence shrink = DOTween.Sequence();
            shrink.AppendInterval(.2f);
            shrink.Append(other.transform.parent.DOScale(0f, 0.4f).SetEase(Ease.InOutSine));
            shrink.AppendCallback(() => { other.transform.parent.gameObject.SetActive(false); });
        }

        if (smashed)
        {
            PlayBounceAnim();
            PlaySplashyAnim(other.transform);
            // Zeroing the velocity before the push gives every bounce the same start, whatever the
            // falling speed.
            rb.velocity = Vector3.zero;
            rb.AddForce(Vector3.up * 550 * rb.mass);
        }
        else if (other.gameObject.tag == "safeFloor")
        {
            PlayBounceAnim();
            PlaySplashyAnim(other.transform);
            stackCount = 0;
            rb.velocity = Vector3.zero;
            rb.AddForce(Vector3.up * 550 * rb.mass);
        }
        else if (other.gameObject.tag == "death")
        {
            GameManager.instance.playerDead();
            // With active false, FixedUpdate holds the ball still and OnTriggerEnter ignores
            // triggers until GameManager sets it true again.
            active = false;
            ResetBallScale();
        }
    }

    void OnTriggerEnter(Collider other)
    {
        if (!active)
            return;
        
        if (other.gameObject.tag == "scoreTrigger" || other.gameObject.tag == "justTrigger")
        {
            if (other.gameObject.tag == "scoreTrigger")
            {
                // The score uses the streak before it grows. The first floor passed after a
                // landing scores with 0, the next with 1.
                GameManager.instance.increaseScore(stackCount);
                stackCount++;
                floorsPassed++;
            }

            
            other.gameObject.SetActive(false);
            // A passed trigger hides its whole parent floor. A trigger with no parent, such as one
            // detached during a smash, is destroyed instead.
            if (other.transform.parent)
                other.transform.parent.gameObject.SetActive(false);
            else
                Destroy(other.gameObject);
        }
    }

    public void reset()
    {
        stackCount = 0;
        transform.position = initpos;
        rb.velocity = Vector3.zero;
    }
    
    private void PlayBounceAnim()
    {
        jumpAnim.Stop();
        jumpAnim.Play();
        audioSource.PlayOneShot(bounceSound);
    }
    
    
    private void ResetBallScale()
    {
        jumpAnim.Stop();
        jumpAnim.transform.localScale = Vector3.one;
    }
    
    private void PlaySplashyAnim(Transform part)
    {
        // The mark goes on the point under the ball, which sits half a unit above the piece it hit.
        Vector3 point = transform.position + new Vector3(0, -0.5f, 0);
        // splashyParticles is read at the same index, so it needs at least as many entries as
        // splashyAnims. With three marks, the index runs 0, 1, 2, 0.
        splashyAnims[splashyAnimIndex].Play(point, mat.color, part);
        splashyParticle = splashyParticles[splashyAnimIndex];
        splashyParticle.transform.position = point;
        splashyParticle.Play();
        splashyAnimIndex = (splashyAnimIndex + 1) % splashyAnims.Count;
    }

    public void UnParentSplashyAnims()
    {
        // Marks get parented to the pieces they hit, so they are detached before GameManager
        // destroys the floors; this keeps them for reuse.
        for (int i = 0; i < splashyAnims.Count; i++)
        {
            if (splashyAnims[i] != null)
                splashyAnims[i].transform.parent = null;
        }
    }
}
