using UnityEngine;

[RequireComponent (typeof(tk2dSprite))]
public class SpriteRandomizer : MonoBehaviour
{
	private void Awake()
	{
		tk2dSprite sprite = this.GetComponent<tk2dSprite>();

        // Each axis flips with a 50% chance, and the sprite gets a random z rotation between 0 and
        // 360 degrees.
        sprite.FlipX = Random.value > 0.5f;
		sprite.FlipY =  Random.value > 0.5f;

        float z = Random.Range(0f, 360f);
        sprite.transform.localEulerAngles = new Vector3(0f, 0f, z);
	}
}
