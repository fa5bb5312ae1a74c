/*
 * Callback signature whose handler hands a password back to the caller through the ref parameter.
 */
namespace TalviMex.Control
{
    public delegate void PasswordRequestEventHandler(Worksheet sender, ref string password);
}
