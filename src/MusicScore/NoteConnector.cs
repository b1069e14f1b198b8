/*
 * Holds one guitar-style link between notes: its start or stop role, whether it is a hammer-on,
 * pull-off or slide, and a number that pairs a start with its stop. The static ToXmlString
 * overloads give the MusicXML names that the writer uses for element names and type attributes.
 */
namespace MusicScore {
    /// <summary>
    /// Note connector.
    /// </summary>
    public class NoteConnector
    {
        #region Constructors

        /// <summary>
        /// Constructor for <see cref="NoteConnector"/>.
        /// </summary>
        /// <param name="type">Type.</param>
        /// <param name="style">Style.</param>
        /// <param name="number">Number.</param>
        public NoteConnector(NodeType type = NodeType.Start, ConnectorStyle style = ConnectorStyle.HammerOn, int number = 1)
        {
            Type = type;
            Style = style;
            Number = number;
        }

        /// <summary>
        /// Copy constructor for <see cref="NoteConnector"/>.
        /// </summary>
        /// <param name="obj">Object to be copied.</param>
        public NoteConnector(NoteConnector obj) : this(obj.Type, obj.Style, obj.Number)
        {
        }

        #endregion

        #region Properties

        public NodeType Type { get; set; }
        public ConnectorStyle Style { get; set; }
        public int Number { get; set; }

        #endregion

        #region Others

        public enum NodeType
        {
            Start, Stop
        }

        /// <summary>
        /// Throws for any value outside the three styles, so a cast integer that is not a defined
        /// style fails here.
        /// </summary>
        public static string ToXmlString(ConnectorStyle style)
        {
            switch (style)
            {
                case ConnectorStyle.HammerOn:
                    return "hammer-on";
                case ConnectorStyle.PullOff:
                    return "pull-off";
                case ConnectorStyle.Slide:
                    return "slide";
                default:
                    throw new System.NotImplementedException();
            }
        }

        public static string ToXmlString(NodeType type)
        {
            switch (type)
            {
                case NodeType.Start:
                    return "start";
                case NodeType.Stop:
                    return "stop";
                default:
                    throw new System.NotImplementedException();
            }
        }

        /// <summary>
        /// Uses the same XML names, so an undefined Style or Type makes ToString throw too.
        /// </summary>
        public override string ToString()
        {
            return string.Format("[NoteConnector: Style={0}, Type={1}, Number={2}]", 
                ToXmlString(Style), ToXmlString(Type), Number.ToString());
        }

        /// <summary>
        /// The writer uses this to put hammer-ons and pull-offs under technical, while slides go
        /// directly under notations.
        /// </summary>
        public bool IsHammerOnOrPullOff()
        {
            return Style == ConnectorStyle.HammerOn || Style == ConnectorStyle.PullOff;
        }

        /// <summary>
        /// Visual style of hammeron-pulloff.
        /// </summary>
        public enum ConnectorStyle
        {
            HammerOn, PullOff, Slide
        }

        #endregion
    }
}
