/*
 * Keeps the player's visible power-up in step with OnEquipPowerUp. While enabled, each announced
 * type is matched to the first PowerUpSetup of that type, and the player's skin picks an animation
 * library name from PowerupSkinMapping. That setup is initialised with the library and a reference
 * to the current handler object, so it can replace that object.
 */
using UnityEngine;
using System.Collections.Generic;

public class PowerUpInitializer : MonoBehaviour
{
    private static string ANIMATION_LIBRARY_FOLDER = "Powerups/";

    [SerializeField] private Player _player;
    [SerializeField] private List<PowerUpSetup> _powerUps;
    [SerializeField] private Transform _goatTransform;

    GameObject _currentPowerUp;

    /// <summary>
    /// Several skins share the default library. A skin missing from this table stops any setup from
    /// being initialised.
    /// </summary>
    public static readonly Dictionary<Enums.PlayerSkinType, string> PowerupSkinMapping  = new Dictionary<Enums.PlayerSkinType, string>() 
        {
            { Enums.PlayerSkinType.Classic, "PowerUps_Anims_Default"},
            { Enums.PlayerSkinType.Cow, "PowerUps_Anims_Default"},
            { Enums.PlayerSkinType.Elsa, "PowerUps_Anims_Gelsa"},
            { Enums.PlayerSkinType.Pony, "PowerUps_Anims_Default"},
            { Enums.PlayerSkinType.JackBlonde, "PowerUps_Anims_JJ"},
            { Enums.PlayerSkinType.JackBrown, "PowerUps_Anims_JJ"},
            { Enums.PlayerSkinType.FlappyBird, "PowerUps_Anims_Default"},
            { Enums.PlayerSkinType.Mario, "PowerUps_Anims_Gario"},
            { Enums.PlayerSkinType.Batman, "PowerUps_Anims_GoatMan"},
            { Enums.PlayerSkinType.Flash, "PowerUps_Anims_Default"},
            { Enums.PlayerSkinType.UltraCow, "PowerUps_Anims_Default"},
            { Enums.PlayerSkinType.Wil , "PowerUps_Anims_Wil"},
            { Enums.PlayerSkinType.SailorMoon , "PowerUps_Anims_Goon"},
            { Enums.PlayerSkinType.Richy , "PowerUps_Anims_Richy" },
        };

    void OnEnable()
    {
        // Subscribing here and unsubscribing in OnDisable keeps exactly one subscription while
        // enabled and none while disabled.
        _player.OnEquipPowerUp += ShowPowerUp;
    }

    void OnDisable()
    {
        _player.OnEquipPowerUp -= ShowPowerUp;
    }

    public void ShowPowerUp(Enums.PowerUpType powerUp)
    {
			foreach (PowerUpSetup setup in _powerUps)
			{
                Enums.PlayerSkinType currentPlayerSkin;
                if(_player.Type == PlayerType.Ghost)
                {
                    GhostPlayer ghostPlayer = (GhostPlayer)_player;
                    currentPlayerSkin = ghostPlayer.PlayerSkin;
                } 
                else 
                {
                    currentPlayerSkin = UnlockManager.Instance.CurrentPlayerSkin;
                }
                    

                // Init the powerup set up that corresponds to the powerup
                if (setup.Type == powerUp && PowerupSkinMapping.ContainsKey(currentPlayerSkin))
	            {
                    // Passing the reference lets the setup destroy the previous handler and store
                    // the new one in _currentPowerUp. If no setup matches the type, or the skin
                    // has no mapping, the loop ends without changing anything.
                    setup.Init(_player, transform, _goatTransform, ref _currentPowerUp, GetSkinLibrary(PowerupSkinMapping[currentPlayerSkin]));

				    break;
				}
            }
	}

    /// <summary>
    /// Loads a prefab from Resources under Powerups/, so Cow becomes
    /// Powerups/PowerUps_Anims_Default. It returns that prefab's tk2dSpriteAnimation, or null if
    /// the load gives no GameObject.
    /// </summary>
    public static tk2dSpriteAnimation GetSkinLibrary(string resourceName)
    {
        var o = Resources.Load(ANIMATION_LIBRARY_FOLDER + resourceName) as GameObject;

        // Grab the player library object and adjust UVs accordingly 
        if (o != null)
        {

            return o.GetComponent<tk2dSpriteAnimation>();
           
        }

        return null;
    }
}
