// Scene "LobbyAlt" in its plainest form: the lobby manager and the notification panel with the notification
// templates that the chat messages raise.
using UnityEngine;
using UnityEngine.UI;
using static Host.Kit;

namespace Host.Scenes
{
    public static class LobbyAlt
    {
        public static void Build()
        {
            MainCamera();
            var lm = Obj("LobbyManager").AddComponent<LobbyManager>();
            var canvas = Canvas();
            var notes = Ui("NotificationPanel", canvas, false);
            lm.notificationPanel = notes;
            var templates = Ui("Templates", canvas, false);
            lm.friendInvitePrefab = Note(templates, "FriendInvitePrefab", "RequestName");
            lm.roomInvitePrefab = Note(templates, "RoomInvitePrefab", "RequestName", "RoomName");
            lm.clanInvitePrefab = Note(templates, "ClanInvitePrefab", "RequestName");
            lm.clanRequestPrefab = Note(templates, "ClanRequestPrefab", "RequestName", "Score");
            lm.friendRequestAcceptedPrefab = Note(templates, "FriendRequestAcceptedPrefab", "RequestName");
            lm.clanRequestAcceptedPrefab = Note(templates, "ClanRequestAcceptedPrefab", "Clan");
            lm.clanKickPrefab = Note(templates, "ClanKickPrefab", "Clan");
        }

        /// <summary>A notification template: a panel with the texts its handler fills.</summary>
        static GameObject Note(GameObject parent, string name, params string[] texts)
        {
            var go = Ui(name, parent, false);
            foreach (var t in texts) Text(t, go);
            return go;
        }
    }
}
