/*
 * Fills one shop entry from the unlockable whose ID is set on the component, and stores itself on
 * that unlockable's MenuItem. Awake fills name, price and icon, then sets the layout by type.
 * Power-ups show a count circle and are blocked by UpdateAmount when none are left. Other types
 * show buy controls until unlocked, through CheckUnlocked.
 */
using UnityEngine;

public class UIMenuItem : MonoBehaviour {

	/// <summary>
	/// Must be set before Awake, which looks up the unlockable by this ID straight away.
	/// </summary>
	public string ID;

	[SerializeField] private GameObject _disableCollider;
	[SerializeField] private GameObject _buyButton;
	[SerializeField] private UILabel _name;
	[SerializeField] private UILabel _price;
	[SerializeField] private UILabel _amount;
	[SerializeField] private UISprite _iconSprite;
	[SerializeField] private GameObject _CircleSprite;
	[SerializeField] private GameObject _gemIcon;
	[SerializeField] private UIGrid _UIGrid;
	[SerializeField] private UIToggle _toggleButton;
	private Unlockable _unlockable;

	void Awake () {
		_unlockable = UnlockManager.Instance.GetUnlockable(ID);
		_name.text = _unlockable.GetTitle();
		_price.text = _unlockable.Price.ToString();
		_iconSprite.spriteName = _unlockable.SpriteName;
		_unlockable.MenuItem = this;

		// Only power-ups show the count circle and get an amount update here.
		if(_unlockable.Type == Enums.UnlockType.Powerup) {
			_CircleSprite.SetActive(true);
			UpdateAmount();
		} else {
			_CircleSprite.SetActive(false);
		}
		
		CheckUnlocked();
	}

	public void UpdateAmount() {
		// A power-up with none left gets a red count and its toggle is blocked.
		if(_unlockable.Amount == 0) {
			// Color takes 0–1 values; 255 clamps to full intensity.
			_amount.color = new Color(255.0f, 0f, 0f);
			_toggleButton.collider.enabled = false;
			_disableCollider.SetActive(true);
		} else {
			_amount.color = new Color(255.0f, 255.0f, 255.0f, 255.0f);
			_toggleButton.collider.enabled = true;
			_disableCollider.SetActive(false);
		}
		_amount.text = _unlockable.Amount.ToString();
	}

	public void CheckUnlocked() {
		if(_unlockable.Unlocked) {
			// Power-ups are left alone in both branches, since their blocking depends on the
			// amount instead.
			if(_unlockable.Type != Enums.UnlockType.Powerup) {
				_disableCollider.SetActive(false);
				_buyButton.SetActive(false);
				_price.gameObject.SetActive(false);
				_gemIcon.SetActive(false);

				// The "1" prefix sorts unlocked items apart when the grid orders by name; each
				// call adds another one.
				this.gameObject.name = "1" + this.gameObject.name;
				// Repositions right after the rename so the new name takes effect in the order.
				_UIGrid.Reposition();
			} 
		} else {
			if(_unlockable.Type != Enums.UnlockType.Powerup) {
				_disableCollider.SetActive(true);
				_buyButton.SetActive(true);
				_price.gameObject.SetActive(true);
				_gemIcon.SetActive(true);
			}
		}
	}
}
