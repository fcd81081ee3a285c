/*
 * Reacts to the ball's contacts. Entering a "Finish" trigger shows the first child of the
 * trigger's parent before notifying gameSys, and touching an object whose name starts with "Pa"
 * plays the trapdoor and lever animations once. Any solid collision plays boingSound at a
 * speed-scaled volume, and objects named "Cr…" are hidden and recorded in gameSys.cristales.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections.Generic;
using UnityEngine.UI;

public class Collisions : MonoBehaviour {

	public GameSystem gameSys;
	public AudioSource boingSound;
    public Rigidbody2D currvel;
    private float currSound;

    private bool palancaOpen;

    private List<GameObject> cristales = new List<GameObject>();


    void Start()
    {
        // Sound volume multiplier read once at start, so later changes to the preference are not
        // picked up here.
        currSound = PlayerPrefs.GetFloat("sounds"); 
    }

    void OnTriggerEnter2D(Collider2D collision) {
		if (collision.tag == "Finish") {
			if (gameSys.hasHitEnd == false) {
				if(GlobalData.instance.isChallenge){
					// In challenge mode the child is switched off and back on, so it is re-enabled
					// even if it was already active.
					if(collision.transform.parent.GetChild(0).gameObject.activeInHierarchy){
						collision.transform.parent.GetChild(0).gameObject.SetActive(false);
					}
					collision.transform.parent.GetChild(0).gameObject.SetActive(true);
				}
				else{
					collision.transform.parent.GetChild(0).gameObject.SetActive(true);
				}
			} 
			gameSys.OnHitEndCollider ();

		}

        if (collision.name.Substring(0, 2) == "Pa") {
            // Latches after the first lever contact, so later contacts do nothing.
            if (palancaOpen == false)
            {
                GameObject.Find("Trampilla(Clone)").GetComponent<Animation>().Play();
                collision.GetComponent<Animation>().Play();

                gameSys.slideSound.Play();

                palancaOpen = true;
            }
        }
    }

    void OnCollisionEnter2D(Collision2D collision)
    {
        if (collision.gameObject.name.Substring(0,2) == "Cr")
        {
            collision.gameObject.SetActive(false);
            gameSys.cristales.Add(collision.gameObject);
        }
        // Louder for faster hits, e.g. speed 25 with currSound 1 gives 0.5; Unity clamps volume to
        // 0–1.
        boingSound.volume = currvel.velocity.magnitude * 0.02f * currSound;
        boingSound.Play();
    }
}
