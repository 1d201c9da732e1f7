/*
 * Captures a square snapshot around the local player at frame end and writes it as a PNG, then
 * eases a UI picture of it toward an offset. TakePhoto must finish before ApplyPhoto, which shows
 * the shared tex field. If the player is moving, a 1x1 sky-colored texture and a skin-matched
 * falling sprite replace the screen grab.
 */
using UnityEngine;
using System.IO;
using System.Collections;

/// <summary>
/// Pairs a skin type with the texture shown for that skin while the player falls.
/// </summary>
[System.Serializable]
public class PlayerSkinTexture
{
	public Enums.PlayerSkinType skin;
	public Texture2D texture;
}

public class Polaroid : MonoBehaviour
{
	#region Editor Properties

	[SerializeField]
	private Camera _camera;

	[SerializeField]
	private Camera _NGUICamera;

	[SerializeField]
	private UITexture _texture;

	[SerializeField]
	private Vector3 _localOffSet;

	[SerializeField]
	private float _slerpTime;

	[SerializeField]
	private UITexture _playerFalling;

	[SerializeField]
	private PlayerSkinTexture[] _textures;

	private Texture2D tex;

	#endregion

	#region Class Methods

	public IEnumerator TakePhoto(Color skyColor)
	{
		// ReadPixels needs the frame fully rendered, so the coroutine waits for end of frame
		// before reading.
		yield return new WaitForEndOfFrame();
	
		// The crop is a square with sides of Screen.height / 4; for example, a height of 1080
		// gives an offset of 135 and a 270x270 capture.
		int photoOffset = Screen.height/8;	

		Vector3 playerScreenPoint = _camera.WorldToScreenPoint(LocalPlayer.Instance.transform.position);

		if (LocalPlayer.Instance.Components.rigidbody.velocity != Vector2.zero)
		{
			_playerFalling.enabled = true;
			// The first entry is the fallback when no entry matches the current skin.
			_playerFalling.mainTexture = _textures[0].texture;
			foreach(PlayerSkinTexture playerSkin in _textures)
			{
				if (playerSkin.skin == UnlockManager.Instance.CurrentPlayerSkin)
				{
					_playerFalling.mainTexture = playerSkin.texture;
					break;
				}
			}

			tex = new Texture2D(1, 1, TextureFormat.RGB24, false);
			tex.filterMode = FilterMode.Point;

			tex.SetPixel(0, 0, skyColor);
			tex.Apply();
		}
		else
		{
			// Moves the capture center up 20 pixels per frame until the square's bottom edge is on
			// screen. For example, y = 95 with an offset of 135 needs two steps, ending at 135.
			while((playerScreenPoint.y - photoOffset) < 0)
			{
				playerScreenPoint = new Vector3(playerScreenPoint.x, playerScreenPoint.y + 20, playerScreenPoint.z);
				yield return new WaitForEndOfFrame();
			}

			tex = new Texture2D(photoOffset * 2, photoOffset * 2, TextureFormat.RGB24, false);
			tex.filterMode = FilterMode.Point;

			tex.ReadPixels(new Rect(playerScreenPoint.x - photoOffset, playerScreenPoint.y - photoOffset, photoOffset * 2, photoOffset * 2), 0, 0);
			tex.Apply();
		}

		File.WriteAllBytes(SocialMediaManager.Instance.ScreenShotName(), tex.EncodeToPNG());
	}

	public void ApplyPhoto()
	{
		_texture.mainTexture = tex;

		// Maps the player's screen point through the UI camera, so the photo starts over the
		// player before easing to the offset.
		Vector3 cameraCenter = Camera.main.WorldToScreenPoint(LocalPlayer.Instance.transform.position);
		this.gameObject.transform.position = _NGUICamera.ScreenToWorldPoint(cameraCenter);

		_localOffSet = new Vector3(_localOffSet.x, _localOffSet.y, _localOffSet.z);

		StartCoroutine(SlerpToLocalPositionRotationScale(transform, _localOffSet, Quaternion.Euler(new Vector3(0, 0, 28.25f)), transform.localScale * 0.4f, _slerpTime));
	}
	#endregion

	#region Coroutines

	private IEnumerator SlerpToLocalPositionRotationScale(Transform toLerp, Vector3 endPosition, Quaternion endRotation, Vector3 endScale, float lerpTime)
	{
		float startTime = Time.time;
		float percentComplete = (Time.time - startTime) / lerpTime;

		while (percentComplete < 1f)
		{
			percentComplete = (Time.time - startTime) / lerpTime;
			toLerp.localPosition = Vector3.Slerp(toLerp.localPosition, endPosition, percentComplete);
			toLerp.rotation = Quaternion.Slerp(toLerp.rotation, endRotation, percentComplete);
			toLerp.localScale = Vector3.Slerp(toLerp.localScale, endScale, percentComplete);
			yield return null;
		}
	}
	#endregion
}
