/*
 * Collects the player's age as up to two characters entered from button presses, then saves it in
 * player state. The bool properties track which buttons can be used: clearing resets them, each
 * accepted input turns on confirm and clear, and numeric input stops at two characters. Show
 * clears the entry before calling base.Show, so each opening starts empty.
 */
namespace SonicDash.UI
{
    public class AgeGateDialog : DialogPage
    {
        public string AgeEntryDisplay
        {
            get;
            private set;
        }

        public bool AgeEntryValid
        {
            get;
            private set;
        }

        public bool NumericButtonsEnabled
        {
            get;
            private set;
        }

        public bool ConfirmButtonEnabled
        {
            get;
            private set;
        }

        public bool ClearButtonEnables
        {
            get;
            private set;
        }

        public AgeGateDialog()
        {
        }

        public override void Show(object parameters)
        {
            OnClearButtonPressed();
            base.Show(parameters);
        }

        public void OnNumericalButtonPressed(string input)
        {
            // A "0" is refused as the first input, so with single-digit inputs the age runs from 1
            // to 99. For example, "0", "4", "2" gives "42".
            if (input.Equals("0") && AgeEntryDisplay.Length == 0)
            {
                return;
            }

            if (AgeEntryDisplay.Length >= 2)
            {
                return;
            }

            AgeEntryDisplay += input;
            AgeEntryValid = true;
            // After "42" the length is 2, so this turns the numeric buttons off, and the check
            // above refuses any further input.
            NumericButtonsEnabled = AgeEntryDisplay.Length < 2;
            ConfirmButtonEnabled = true;
            ClearButtonEnables = true;
        }

        public void OnClearButtonPressed()
        {
            AgeEntryDisplay = string.Empty;
            AgeEntryValid = false;
            NumericButtonsEnabled = true;
            ConfirmButtonEnabled = false;
            ClearButtonEnables = false;
        }

        public void OnConfirmPressed()
        {
            if (AgeEntryValid)
            {
                Close();
                int age = int.Parse(AgeEntryDisplay);
                StoreCurrentAge(age);
            }
        }

        public void StoreCurrentAge(int age)
        {
            // "PlayersAgeSet" is raised inside the using block, while the writer passed along with
            // it is still open.
            using (var writer = new PlayerStateWriter("setting players age"))
            {
                writer.PlayerState.SetPlayersAge(age);
                HLEventDispatch.GenerateEvent("PlayersAgeSet", writer);
            }
        }
    }
}
