namespace FensaFen
{
    public partial class CommandButton
    {
        // Once the form has laid its controls out, the picture and caption are drawn at their new place.
        private void CommandButton_CompleteLayout()
        {
            Invalidate();
        }
    }
}
