namespace AstmLib.Defines
{
    // The four delimiters a message header declares: H|\^& gives field '|', repeat '\', component '^', escape '&'.
    public class AstmDelimiters
    {
        public static readonly AstmDelimiters Default = new AstmDelimiters('|', '\\', '^', '&');

        public AstmDelimiters(char field, char repeat, char component, char escape)
        {
            Field = field;
            Repeat = repeat;
            Component = component;
            Escape = escape;
        }

        public char Field { get; private set; }
        public char Repeat { get; private set; }
        public char Component { get; private set; }
        public char Escape { get; private set; }

        public string Definition
        {
            get { return new string(new[] { Repeat, Component, Escape }); }
        }

        // Reads the delimiters from a header line; null when the line is too short to declare them.
        public static AstmDelimiters FromHeader(string headerLine)
        {
            if (headerLine == null || headerLine.Length < 5 || headerLine[0] != 'H')
            {
                return null;
            }
            return new AstmDelimiters(headerLine[1], headerLine[2], headerLine[3], headerLine[4]);
        }
    }
}
