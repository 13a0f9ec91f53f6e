/*
 * Groups the return flag, next state number, state stack value and Lexer reference used together.
 */
namespace LitJson
{
    internal class FsmContext
    {
        public bool Return;
        public int NextState;
        public Lexer L;
        public int StateStack;
    }
}
