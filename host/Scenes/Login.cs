// Scene "Login" in its plainest form: the objects, names and fields that LoginManager and PhotonChatManager use.
using UnityEngine;
using UnityEngine.UI;
using static Host.Kit;

namespace Host.Scenes
{
    public static class Login
    {
        /// <summary>
        /// Builds the scene top down and fills each LoginManager field as soon as its object
        /// exists, so every reference it holds points at an object under this one canvas.
        /// </summary>
        public static void Build()
        {
            MainCamera();
            var lm = Obj("LoginManager").AddComponent<LoginManager>();
            // PhotonChatManager gets its own object and no fields from here.
            Obj("PhotonChat").AddComponent<PhotonChatManager>();

            var canvas = Canvas();
            var loading = Ui("LoadingIndicator", canvas);
            lm.loadingIndicator = loading;
            lm.loadingImage = Image("LoadingImage", loading).gameObject;
            lm.loadingText = Text("LoadingText", loading, "LOADING");

            var panel = Ui("CreateAccountPanel", canvas, false);
            lm.createAccountPanel = panel;
            lm.title = Text("Title", panel, "CREATE YOUR ACCOUNT");
            var name = Input("Username", panel);
            // The one input field is handed over three ways: its GameObject, the InputField itself
            // and the text component it draws with.
            lm.username = name.gameObject;
            lm.ipf = name;
            lm.inputTXT = name.textComponent;
            // On registers the named method as a click handler and returns the same Button, so the
            // calls chain and CREATE can be kept as confirmBTN.
            var create = Button("CreateBTN", panel, "CREATE").On(lm, "CreateAccount");
            lm.confirmBTN = create;
            // Tapping the name opens the on-screen keyboard; its text goes to the name and confirms with CREATE.
            name.gameObject.AddComponent<Button>().On(lm, "OpenTSK", name.textComponent).On(lm, "SelectButtonForTSK", create);

            var exist = Ui("AccountExistPanel", canvas, false);
            lm.accountExistPanel = exist;
            lm.errorText = Text("ErrorText", exist).gameObject;
            // OK runs its two handlers in the order added: hide the error panel, then show the
            // create panel again.
            Button("CloseBTN", exist, "OK").On(exist, "SetActive", false).On(panel, "SetActive", true);

            lm.multiAccText = Text("MultiAccText", canvas, "THIS ACCOUNT IS ONLINE ON ANOTHER DEVICE", false).gameObject;
        }
    }
}
