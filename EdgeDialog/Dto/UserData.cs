namespace Jira.DialogModel.Dto
{
    public class UserData
    {
        /// <summary>Path of the add-in's path.xml.</summary>
        public string userPath { get; set; }
    }
}
