/*
 * Turns a drag gesture into a ball launch. Each drag frame adds the world-space pointer movement,
 * scaled by 8 × force, to deltaValue, while the aim indicator stretches toward the pointer and a
 * coroutine fades ballFx over the drag time. On release, a drag shorter than 0.85 s whose total
 * exceeds 2000 goes to gameSys.LaunchBall. Dragging again after a shot spawns a fresh player
 * instead, with hasShotBall and draggedWhileReset choosing which path each callback takes.
 */
using UnityEngine;
using System.Collections;

using UnityEngine.EventSystems;

public class Controls : MonoBehaviour,IBeginDragHandler, IDragHandler, IEndDragHandler {
	private Vector2 deltaValue = Vector2.zero;
	public float force = 3.1f;

	float timeCount;

	public Transform ballDrag;
	public SpriteRenderer ballFx;

	public bool hasShotBall;
	public bool draggedWhileReset;
	float dragTime;

	public GameSystem gameSys;

	public void OnBeginDrag(PointerEventData data){
		if (!hasShotBall) {
			dragTime = 0;
			StopAllCoroutines ();
			StartCoroutine (CountDragTime ());
			deltaValue = Vector2.zero;
			draggedWhileReset = false;

			SetupBallDrag ();
		} else {
			draggedWhileReset = true;
		}
	}

	public void OnDrag(PointerEventData data){
		if (!hasShotBall) {
			// The previous pointer position is the current one minus this frame's delta, converted
			// to world space.
			Vector2 startDrag = Camera.main.ScreenToWorldPoint (data.position - data.delta);
			Vector2 endDrag = Camera.main.ScreenToWorldPoint (data.position);

			// Adds a small upward bias of 0.025 for every drag frame.
			Vector2 deltaDrag = new Vector2 (endDrag.x, endDrag.y + 0.025f) - startDrag;
			deltaValue += deltaDrag * 8 * force;

			DraggingBallDrag (new Vector2 (endDrag.x, endDrag.y - 1));
		}
	}

	public void OnEndDrag(PointerEventData data){
		if (!hasShotBall && !draggedWhileReset) {
			// Drags lasting 0.85 s or longer are cancelled.
			if (dragTime < 0.85f) {
				// Shrinks by 10% steps until at most 9000, e.g. 10000 becomes 9000.
				while (deltaValue.magnitude > 9000) {
					deltaValue *= 0.9f;
				}

				if (deltaValue.magnitude > 2000) {
					gameSys.LaunchBall (deltaValue, dragTime);
					deltaValue = Vector2.zero;
					hasShotBall = true;
					DragEnded (true);
				} else {
					DragEnded (false);
				}
			}else{
				DragEnded (false);
			}
		}else if(hasShotBall && draggedWhileReset){
			gameSys.InstantiatePlayer ();
			hasShotBall = false;
		}
	}

	public void ResetBall(){
		// Only resets after a shot that was not followed by a reset drag.
		if (hasShotBall && !draggedWhileReset) {
			gameSys.ResetBall ();
			hasShotBall = false;
		}

	}

	IEnumerator CountDragTime(){
		Debug.Log ("Started");
		// Alpha is 1 − dragTime, so the effect is fully faded after one second.
		while (dragTime < 1) {
			dragTime += Time.deltaTime;
			ballFx.color = new Color (1, 1, 1, 1 - dragTime);
			yield return null;
		}
	}

	void SetupBallDrag(){
		ballDrag.transform.position = transform.position;
		ballDrag.transform.localScale = Vector3.zero;
		ballFx.transform.localScale = new Vector3 (0.12f, 1, 1);

	}
	void DraggingBallDrag(Vector2 aimPoint){
		float distancia = Vector2.Distance (transform.position, aimPoint);

		ballDrag.transform.localScale = new Vector3 (2, 2, distancia);

		ballDrag.transform.LookAt (aimPoint);
	}

	void DragEnded(bool shot){
		StartCoroutine (CloseEffect (shot));
	}

	IEnumerator CloseEffect(bool shot){
		if (shot) {
			float currScale = 1;
			while (currScale > 0) {
				ballFx.transform.localScale = new Vector3 (0.12f * currScale, 1, 1);
				// On a shot, alpha rises by 0.2 each frame while the effect shrinks over about a
				// third of a second.
				ballFx.color = new Color (1, 1, 1, ballFx.color.a + 0.2f);
				currScale -= Time.deltaTime * 3;
				if (currScale <= 0) {
					currScale = 0;
				}
				ballFx.transform.localScale = new Vector3 (0.12f * currScale, 1, 1);
				yield return null;
			}
		} else {
			float currColor = ballFx.color.a;
			while (currColor > 0) {
				currColor -= Time.deltaTime * 3;
				if (currColor <= 0) {
					currColor = 0;
				}
				ballFx.color = new Color (1, 1, 1,currColor);
				yield return null;
			}

		}
	}
}
