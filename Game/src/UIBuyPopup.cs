/*
 * Runs a shop purchase for one unlockable; SetUnlockable must be called before Start, which reads
 * the price, title and icon. A quantity of at least 1 sets total = amount × price. A purchase
 * deducts gems if there are enough, then either adds the amount to a powerup or unlocks any other
 * type, saves, and shows a message. In the shopping tutorial, extra UI is hidden and colliders are
 * toggled to lead the player from purchase to close.
 */
using UnityEngine;

public class UIBuyPopup : UIPopup
{
	#region Editor Properties

	[SerializeField]
	private Unlockable _unlockable;

	[SerializeField]
	private UIMenuItem _menuItem;

	[SerializeField]
	private UILabel _name;

	[SerializeField]
	private UILabel _amountLabel;

	[SerializeField]
	private UILabel _totalLabel;

	[SerializeField]
	private UILabel _messageLabel;

	[SerializeField]
	private UILabel _description;

	[SerializeField]
	private UISprite _iconSprite;

	[SerializeField]
	private GameObject[] _hiddenUI;

	[SerializeField]
	private GameObject _purchaseButton;

	[SerializeField]
	private UIAtlas _pointAtlas;

	[SerializeField]
	private GameObject[] _hiddenForTutorial;

	[SerializeField]
	private Collider _backgroundCollider;

	[SerializeField]
	private Collider _closeButtonCollider;
	
	[SerializeField]
	private GameObject _arrowPurchase;
	
	[SerializeField]
	private GameObject _arrowClose;

	#endregion

	#region Private Fields

	/// <summary>
	/// Quantity, unit price and their product, which the click handlers keep in step.
	/// </summary>
	private int _amount;
	private int _price;
	private int _total;

	#endregion

	#region Unity Methods

	private void Start()
	{
		_messageLabel.enabled = false;
		_amount = 1;
		_price = _unlockable.Price;
		_total = _price;

		_name.text = _unlockable.GetTitle();
		_description.text = _unlockable.GetDescription();
		_amountLabel.text = _amount.ToString();
		_totalLabel.text = _total.ToString();

		if (_unlockable.Type == Enums.UnlockType.PlayerSkin)
		{
			// Player skin icons use the point atlas; other types keep the sprite's existing atlas.
			_iconSprite.atlas = _pointAtlas;
		}

		_iconSprite.spriteName = _unlockable.SpriteName;


		if (_unlockable.Type != Enums.UnlockType.Powerup)
		{
			// Every type except powerups hides the _hiddenUI objects and keeps the amount fixed at
			// 1.
			HideObjects(_hiddenUI);
		}

		if (Interface.Instance.CurrentGameState == Enums.GameState.ShoppingTutorial)
		{
			HideObjects(_hiddenForTutorial);
			_arrowPurchase.SetActive(true);
			// Leaves purchase as the only tutorial action. ClickedPurchase re-enables the close
			// collider, but not the background.
			_backgroundCollider.enabled = false;
			_closeButtonCollider.enabled = false;
		}
	}

	#endregion

	#region Class Methods

	public void SetUnlockable(string id, UIMenuItem menuItem)
	{
		_unlockable = UnlockManager.Instance.GetUnlockable(id);
		_menuItem = menuItem;
	}

	public void ClickedPlus()
	{
		_messageLabel.enabled = false;
		_amount++;
		_amountLabel.text = _amount.ToString();
		// For example, at a price of 50, going from 2 to 3 gives a total of 150.
		_total = _amount * _price;
		_totalLabel.text = _total.ToString();
	}

	public void ClickedMinus()
	{
		_messageLabel.enabled = false;
		// Minus is ignored at 1, so the quantity and total never drop below one unit.
		if (_amount > 1)
		{
			_amount--;
			_amountLabel.text = _amount.ToString();
			_total = _amount * _price;
			_totalLabel.text = _total.ToString();
		}
	}

	public void ClickedPurchase()
	{
		SoundManager.Instance.PlayClick();

		// Only the total is checked, so buying 3 at a price of 50 needs at least 150 gems.
		if (Interface.Instance.GemScore >= _total)
		{
			// Log upsight analytics on this successful purchase
			LogPurchaseWithUpsight();

			Interface.Instance.GemScore -= _total;
			if (_unlockable.Type == Enums.UnlockType.Powerup)
			{
				_unlockable.Amount += _amount;
				_menuItem.UpdateAmount();
				// After a powerup purchase the quantity resets to 1 and the total to one unit's
				// price.
				_amount = 1;
				_total = _price;
				_amountLabel.text = _amount.ToString();
				_totalLabel.text = _total.ToString();

				_unlockable.Save();
			}
			else
			{
				_unlockable.Unlocked = true;
				_unlockable.Save();
				_menuItem.CheckUnlocked();
				// Other types are one-time unlocks, so the purchase button is hidden after
				// success.
				_purchaseButton.SetActive(false);
			}

			_messageLabel.enabled = true;
			_messageLabel.text = Language.Get(Enums.TextKeys.SHOP_SUCCESS.ToString());
		}
		else
		{
			_messageLabel.enabled = true;
			_messageLabel.text = Language.Get(Enums.TextKeys.SHOP_NOT_ENOUGH.ToString());
			Debug.Log("Not Enough Gems!");
		}

		if (Interface.Instance.CurrentGameState == Enums.GameState.ShoppingTutorial)
		{
			if (EventManager.OnUIButtonClicked != null)
			{
				EventManager.OnUIButtonClicked(UIButtonType.Purchase);
			}
			_purchaseButton.GetComponent<Collider>().enabled = false;
			_arrowPurchase.GetComponent<TweenScale>().PlayReverse();
			_arrowClose.SetActive(true);
			_closeButtonCollider.enabled = true;
		}
	}

	private void HideObjects(GameObject[] hideObjects)
	{
		foreach(GameObject hide in hideObjects)
		{
			hide.SetActive(false);
		}
	}

	private void LogPurchaseWithUpsight()
	{
		string purchasedFrom = string.Empty;
		// Any other type leaves the source string empty.
		switch(_unlockable.Type)
		{
			case Enums.UnlockType.Powerup:
				purchasedFrom = "Power_Up_Menu";
				break;
			case Enums.UnlockType.PlayerSkin:
				purchasedFrom = "Player_Skins_Menu";
				break;
			case Enums.UnlockType.LevelSkin:
				purchasedFrom = "Level_Skins_Menu";
				break;
		}

		UpsightManager.CustomEventWithValue(_unlockable.ID, purchasedFrom, _amount, null, "Purchase", null, true);
	}
	#endregion
}
