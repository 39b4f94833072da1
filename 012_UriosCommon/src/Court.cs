namespace UriosCommon
{
    /// <summary>A Dutch district court (rechtbank), with its main seat and the court of appeal (gerechtshof) above it.</summary>
    public class Court
    {
        public Court(string name, string city, string appellateCourt)
        {
            Name = name;
            City = city;
            AppellateCourt = appellateCourt;
        }

        /// <summary>The court's name as the office setting OfficeCourt and a case's court hold it, e.g. "Rechtbank Gelderland".</summary>
        public string Name { get; }
        public string City { get; }
        public string AppellateCourt { get; }

        public override string ToString() => Name;
    }
}
