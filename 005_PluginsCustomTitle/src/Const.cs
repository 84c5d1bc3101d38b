/*
 * Holds the call order and rules file name shared by the title retriever.
 */
namespace Plugins.CustomTitle
{
    public static class Const
    {
        public const int CallOrder = 11;
        public static readonly string RulesFileName = "CustomTitle.txt";
    }
}
