namespace Jira.DialogModel.Dto
{
    public class IssueData
    {
        /// <summary>Numeric id of the parent issue.</summary>
        public string issueId { get; set; }
    }
}
