namespace AkaneTheKunoichi
{
    /// <summary>
    /// A pad input that an act can be bound to. The order is relied on: buttons are numbered from
    /// A, and DPadLeft to BigButton are walked in sequence.
    /// </summary>
    public enum JoystickButtons
    {
        None, DPadLeft, DPadRight, DPadUp, DPadDown, A, B, X, Y, LS, RS, LT, RT, Start, BigButton
    }
}
