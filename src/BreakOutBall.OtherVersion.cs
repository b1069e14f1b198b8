/*
 * Drives a breakout ball through a Rigidbody2D. Initialize must run first: it caches the body and
 * the name table used to recognise blocks, the paddle and walls, then serves the ball. Blocks are
 * hit as collisions and raise OnBlockHit. Walls and the paddle are triggers, where the velocity is
 * set by hand, and crossing the left wall raises OnBallOutOfScreen. PauseForSeconds freezes the
 * ball and later restores the saved velocity by invoking ReleaseBall.
 */
using System.Collections.Generic;
using UnityEngine;

public class BreakOutBall : MonoBehaviour
{
	public float VelocityIncrement = 1.1f;
	const float MaxStartVelocity = 10f;
	const float MinStartVelocity = 5f;

	const float MinStartAngle = -30f;
	const float MaxStartAngle = 30f;
	const float MinBounceAngle = 178f;
	const float MaxBounceAngle = 60f;

	public delegate void Action ();
	public delegate void Action<T> (T obj);
	public event Action OnBallOutOfScreen;
	public event Action<BreakOutBlock> OnBlockHit;

	Vector2 velocity;
	bool paused;
	float pauseUntil;
	Rigidbody2D body;
	Dictionary<ObjectName, string> ObjectNames;

	public void Initialize(Dictionary<ObjectName, string> objectNames)
	{
		body = GetComponent<Rigidbody2D>();
		ObjectNames = objectNames;
		Reset();
	}

	public void Reset()
	{
		// ball location and initial velocity
		float angle = Random.Range(MinStartAngle, MaxStartAngle);
		var length = Random.Range(MinStartVelocity, MaxStartVelocity);
		body.velocity = GetVelocityVector(length, angle);
		// Each serve leaves from the same local point at a random angle within ±30 degrees and a
		// speed between 5 and 10.
		gameObject.transform.localPosition = (Vector2)new Vector2(-350, 0);
	}

	public void PauseForSeconds(float time)
	{
		// Velocity is saved only on the first pause, so overlapping pauses keep the real velocity
		// instead of storing zero. CancelInvoke drops any pending release, so the timer restarts
		// from the latest call.
		if (!paused)
		{
			velocity = body.velocity;
		}
		paused = true;
		body.velocity = new Vector2(0f, 0f);
		CancelInvoke();
		Invoke("ReleaseBall", time);
	}

	void ReleaseBall()
	{
		paused = false;
		body.velocity = velocity;
	}

	Vector2 GetVelocityVector(float length, float angle)
	{
		float angleInRadians = angle * Mathf.Deg2Rad;
		//Calculate the velocity vector components
		float y = Mathf.Max(length, MinStartVelocity) * Mathf.Sin(angleInRadians);
		float x = Mathf.Max(length, MinStartVelocity) * Mathf.Cos(angleInRadians);
		return new Vector2(x, y);
	}

	void OnCollisionEnter2D(Collision2D collision)
	{
		HandleBlockCollision(collision);
	}

	void OnTriggerEnter2D(Collider2D collision)
	{
		// Both handlers run for every trigger. For a paddle contact, the wall handler's minimum
		// horizontal speed is applied first, and then the paddle handler replaces the velocity.
		HandleWallCollision(collision);
		HandlePaddleCollision(collision);
	}

	void HandleBlockCollision(Collision2D collision)
	{
		if (collision.gameObject.name != ObjectNames[ObjectName.Block])
		{
			return;
		}

		// sound effect
		MusicAudioManager.PlayFretNoise(MusicAudioManager.ToneType.OK_BLING, 0.8f);
		if (OnBlockHit != null)
		{
			OnBlockHit(collision.gameObject.GetComponent<BreakOutBlock>());
		}
	}

	void HandlePaddleCollision(Collider2D collision)
	{
		if (collision.gameObject.name != ObjectNames[ObjectName.Paddle])
		{
			return;
		}

		// sound effect
		MusicAudioManager.PlayFretNoise(MusicAudioManager.ToneType.BUTTON_CLICK, 1f);

		GameObject paddle = collision.gameObject;
		float distanceToPaddle = gameObject.GetComponent<RectTransform>().localPosition.y - paddle.GetComponent<RectTransform>().localPosition.y;

		//Get the paddle's height
		float paddleHeight = paddle.GetComponent<RectTransform>().GetHeight();

		//Change the value of -1 to 1
		float y = distanceToPaddle / (paddleHeight / 2);

		float angle = y * MaxBounceAngle;

		// update ball velocity
		var previousLength = body.velocity.magnitude;
		// Speed compounds on each paddle hit: 5 becomes 5.5, then 6.05.
		var newLength = previousLength * VelocityIncrement;
		var newVelocity = GetVelocityVector(newLength, angle);
		body.velocity = newVelocity;
	}

	void HandleWallCollision(Collider2D collision)
	{
		Vector2 newVelocity = body.velocity;
		// Only the right wall flips x; the left wall keeps x and counts as a miss below. A zero x
		// becomes +MinStartVelocity, because Mathf.Sign(0) is 1.
		newVelocity.x = collision.name == ObjectNames[ObjectName.RightWall] ? -newVelocity.x : newVelocity.x;
		//To avoid ball jamming in the walls, update X and Y velocity
		newVelocity.x = Mathf.Abs(newVelocity.x) < MinStartVelocity ? MinStartVelocity * Mathf.Sign(newVelocity.x) : newVelocity.x;
		// Change direction of the ball along the Y axis when colliding with walls (bouncing against walls)
		newVelocity.y = collision.name == ObjectNames[ObjectName.TopWall] || collision.name == ObjectNames[ObjectName.BottomWall] ? -newVelocity.y : newVelocity.y;
		// Reassign velocity to ball so it responds to the changes above
		body.velocity = newVelocity;

		// Ball crosses the side wall, broadcast the message
		if (collision.name == ObjectNames[ObjectName.LeftWall])
		{
			if (OnBallOutOfScreen != null)
			{
				OnBallOutOfScreen();
			}
			MusicAudioManager.PlayFretNoise(MusicAudioManager.ToneType.BUTTON_CLICK_NOT_AVAILABLE, 1f);
		}
	}
}
