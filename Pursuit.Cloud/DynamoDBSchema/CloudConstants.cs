/*
 * Holds StringNULL, a shared string constant whose text is NULL.
 */
namespace Pursuit.Cloud.DynamoDBSchema
{
    public class CloudConstants
    {
        public const string StringNULL = "NULL";
    }
}
