namespace ZenvaVex.Forms.ReminderGui
{
    /// <summary>Session of the new-reminder wizard: the kind of reminder chosen and the values entered for it.</summary>
    internal class ReminderWizardSession : PathWizardSession
    {
        public enum SessionKeys
        {
            ReminderType,
            ReminderDate,
            ClientId,
            InvoiceId
        }
    }
}
