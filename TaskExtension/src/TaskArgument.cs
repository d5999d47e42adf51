/*
 * A named string argument with an optional number; TrNumber stays null until it is set.
 */
namespace TaskExtension
{
    public class TaskArgument
    {
        public string Name { get; set; }
        public string Value { get; set; }
        public int? TrNumber { get; set; }

    }
}
