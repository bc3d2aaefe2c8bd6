// Stand-in for Microsoft.Xna.Framework.GamerServices (XNA's sign-in and billing service),
// which MonoGame does not carry. Guide.IsTrialMode always answers trial; message boxes are
// written to the console and answered with their focused button; nobody is signed in unless a
// test signs a gamer in itself.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Microsoft.Xna.Framework.GamerServices
{
    public enum MessageBoxIcon
    {
        None,
        Error,
        Warning,
        Alert
    }

    public static class Guide
    {
        /// <summary>
        /// No purchase can be made here, so the game is always the trial.
        /// </summary>
        public static bool IsTrialMode
        {
            get { return true; }
        }

        /// <summary>
        /// Writes the box to the console and completes at once with the focused button.
        /// </summary>
        public static IAsyncResult BeginShowMessageBox(string title, string text, IEnumerable<string> buttons,
            int focusButton, MessageBoxIcon icon, AsyncCallback callback, object state)
        {
            Console.WriteLine("[" + icon + "] " + title + ": " + text + " [" + string.Join(" | ", buttons) + "]");

            var answer = new TaskCompletionSource<int?>(state);
            answer.SetResult(focusButton);
            if (callback != null)
            {
                callback(answer.Task);
            }
            return answer.Task;
        }

        /// <summary>
        /// The index of the chosen button.
        /// </summary>
        public static int? EndShowMessageBox(IAsyncResult result)
        {
            return ((Task<int?>)result).Result;
        }
    }

    public class Gamer
    {
        static SignedInGamerCollection mSignedInGamers = new SignedInGamerCollection();

        public static SignedInGamerCollection SignedInGamers
        {
            get { return mSignedInGamers; }
        }
    }

    public class SignedInGamer : Gamer
    {
        GamerPrivileges mPrivileges = new GamerPrivileges();

        public bool IsSignedInToLive { get; set; }

        public GamerPrivileges Privileges
        {
            get { return mPrivileges; }
        }
    }

    public class GamerPrivileges
    {
        public bool AllowPurchaseContent { get; set; }
    }

    /// <summary>
    /// One seat per player; an empty seat is null.
    /// </summary>
    public class SignedInGamerCollection
    {
        SignedInGamer[] mGamers = new SignedInGamer[4];

        public SignedInGamer this[PlayerIndex index]
        {
            get { return mGamers[(int)index]; }
            set { mGamers[(int)index] = value; }
        }
    }
}
