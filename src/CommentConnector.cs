internal class CommentConnector
{
}
