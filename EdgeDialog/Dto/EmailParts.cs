/*
 * Item fields written as emailParts.json just before the sub-task dialog opens.
 */
namespace Jira.DialogModel.Dto
{
    public class EmailParts
    {
        public string subject { get; set; }
        public string body { get; set; }
        public string header { get; set; }
        public string timeStamp { get; set; }
        public bool isCalendar { get; set; }
    }
}
