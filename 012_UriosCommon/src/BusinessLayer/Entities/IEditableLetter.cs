namespace UriosCommon.BusinessLayer.Entities
{
    /// <summary>The texts of a letter that the user can edit before it is sent.</summary>
    public interface IEditableLetter : ILetterObject
    {
        new System.DateTime Date { get; set; }
        new string Concerning { get; set; }
        string OurReference { get; set; }
        string YourReference { get; set; }
        string IntroducingSentence { get; set; }
        string ClosingSentence { get; set; }
        /// <summary>Whether the closing sentence from the settings is used instead of ClosingSentence.</summary>
        bool IsDefaultClosingSentence { get; set; }
        /// <summary>The closing sentence the letter gets: the default one or the edited one.</summary>
        string GetClosingSentence();
    }
}
