/*
 * On the first local player contact, pushes a missile with a set force and shows a warning at this
 * trigger's height.
 */
using UnityEngine;

public class MissileTrigger : MonoBehaviour
{
	[SerializeField]
	private Vector2 _force;

	[SerializeField]
	private Rigidbody2D _rigidBody;

	private bool _triggered;

	#region monoBehaviour

	private void OnTriggerEnter2D(Collider2D other)
	{
        // _triggered stops the missile from being pushed a second time.
        if (other.gameObject.tag == "Player" && other.GetComponent<Player>().Type == PlayerType.Local &&
            !_triggered)
		{
			_triggered = true;

			_rigidBody.AddForce(_force);

		    Interface.Instance.ShowWarning(transform.position.y);
		}
	}

	#endregion
}
