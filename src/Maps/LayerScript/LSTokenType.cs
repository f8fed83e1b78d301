/*
 * Token kinds for LayerScript source, with None as the zero default; the values are implicit and
 * follow declaration order, so inserting a member renumbers every member after it.
 */
namespace RalsaFen.Maps.LayerScript
{
    public enum LSTokenType
    {
        None,
        //Punctuation
        ParenOpen,
        ParenClose,
        //Opcodes
        Func,
        Set,
        Label,
        Jump,
        Yield,
        Print,
        //Direction names
        Up,
        Down,
        Left,
        Right,
        UpLeft,
        UpRight,
        DownLeft,
        DownRight,
        //Keywords for expressions
        Move,
        MoveAbs,
        MoveOrg,
        SetOrg,
        SetOrgAbs,
        Shake,
        Pause,
        PlaySfx,
        End,
        Clamp,
        Value,
        Ident,
        StringLit,
        //Named constants
        True,
        False,
        Pi,
        Tau,
        TimeStep,
        //Easing functions...
        In,
        Out,
        InOut,
        Back,
        Bounce,
        Circ,
        Cubic,
        Elastic,
        Quad,
        Sine,
        //Path functions
        CircleX,
        CircleY,
        EndCommand,
        EOF
    }
}
