// The game's assets in their plainest form: blank placeholder sprites and clips under the Resources paths the
// scripts load, named as the scripts look them up. Item art follows the stand-in web service's catalogue.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace Host
{
    public static class Assets
    {
        public static readonly string[] Sounds = { "Click", "ClickFail", "Item", "Tele", "Thunder", "Die", "Splat", "Fire", "Cannon", "Jump", "MBox", "Spin", "BG1", "BG2", "BG3", "BG4" };
        /// <summary>The race maps: each is a scene of that name, and its thumbnail sprite carries the name.</summary>
        public static readonly string[] Maps = { "Map1", "Map2", "Map3", "Map4" };
        public const int Emblems = 10;

        /// <summary>(type, name) of every catalogue item, read from the web service's catalogue file.</summary>
        public static List<(string type, string name)> Catalogue()
        {
            string file = Path.Combine(AppContext.BaseDirectory, "WebService", "catalogue.csv");
            return File.ReadAllLines(file).Skip(1).Where(l => l.Trim().Length > 0)
                .Select(l => l.Split(',')).Select(c => (c[0].Trim(), c[1].Trim())).ToList();
        }

        /// <summary>A character's look on a level skin; the Classic look keeps the character's own name.</summary>
        public static string SkinLibrary(Enums.PlayerSkinType skin, Enums.LevelSkinType level) => level == Enums.LevelSkinType.Classic ? skin.ToString() : skin + "" + level;

        public static void Register()
        {
            foreach (var s in Sounds) Resources.Register("Sounds/" + s, AudioClip.Create(s));
            foreach (var m in Maps) Resources.Register("UI/MapThumbnails/" + m, Sprite.Blank(m));
            for (int i = 1; i <= Emblems; i++) Resources.Register("UI/Emblems/" + i, Sprite.Blank(i.ToString()));
            Resources.Register("UI/TrollItems/TELE", Sprite.Blank("TELE"));
            foreach (Enums.PlayerSkinType skin in Enum.GetValues(typeof(Enums.PlayerSkinType)))
            foreach (var level in RunnerAssets.Skins)
            {
                var library = new GameObject(SkinLibrary(skin, level));
                var clips = new[] { "Idle", "Run", "Jump", "Fall", "Die" };
                library.AddComponent<tk2dSpriteAnimation>().clips = Array.ConvertAll(clips, c => new tk2dSpriteAnimationClip { name = c });
                Resources.Register("AnimationLibraries/" + library.name, library);
            }
            foreach (var (type, name) in Catalogue())
            {
                if (type == "Character") Resources.Register("UI/Characters/" + name, Sprite.Blank(name));
                else Resources.Register("UI/TrollItems/" + name, Sprite.Blank(name));
            }
            Prefabs.Register();
            RunnerAssets.Register();
        }
    }
}
