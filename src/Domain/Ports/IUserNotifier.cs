namespace LORLETIA.ProjectAssistant.Domain.Ports
{
    /// <summary>
    /// Defines user-interface notification operations.
    /// </summary>
    public interface IUserNotifier
    {
        /// <summary>
        /// Shows an informational message.
        /// </summary>
        /// <param name="message">Gets or sets the message to show.</param>
        void ShowMessage(string message);

        /// <summary>
        /// Shows a success message.
        /// </summary>
        /// <param name="message">Gets or sets the message to show.</param>
        void ShowSuccessMessage(string message);

        /// <summary>
        /// Shows a warning message.
        /// </summary>
        /// <param name="message">Gets or sets the message to show.</param>
        void ShowWarningMessage(string message);

        /// <summary>
        /// Shows a success message that cannot be dismissed, automatically closing after the specified
        /// number of seconds.
        /// </summary>
        /// <param name="message">Gets or sets the message to show.</param>
        /// <param name="secondsUntilAutoClose">Gets or sets the number of seconds before the message closes itself.</param>
        void ShowTimedSuccessMessage(string message, int secondsUntilAutoClose);

        /// <summary>
        /// Shows a yes/no confirmation message. Defaults to "No" so accidental Enter presses (for example,
        /// double-activating from a button placed in the SOLIDWORKS command manager) do not trigger destructive
        /// or long-running work by surprise.
        /// </summary>
        /// <param name="message">Gets or sets the question to ask.</param>
        /// <returns>True when the user answers yes; otherwise, false.</returns>
        bool Confirm(string message);
    }
}
