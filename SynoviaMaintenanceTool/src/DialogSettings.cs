namespace Synovia.MaintenanceTool
{
    /// <summary>
    /// What a plain dialog shows; a button or check box without text is left out.
    /// </summary>
    public class DialogSettings
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public string PositiveButtonText { get; set; }
        public string NegativeButtonText { get; set; }
        public string CheckBoxText { get; set; }
        public DialogStyle DialogStyle { get; set; }
        public DialogButtonStyle ButtonStyle { get; set; }
    }

    /// <summary>
    /// The pressed button (positive or not) and the check box state.
    /// </summary>
    public class DialogResult
    {
        public DialogResult(bool accepted, bool checkBox)
        {
            Accepted = accepted;
            CheckBox = checkBox;
        }

        public bool Accepted { get; }

        public bool CheckBox { get; }
    }
}
