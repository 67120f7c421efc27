// Stand-in written for this project: the callback results of DynamoDBContext in the Unity build of
// the AWS SDK, handed to the callback overloads of SaveAsync/LoadAsync (see DynamoDBCallbacks.cs).
using System;

namespace Amazon.DynamoDBv2
{
    public class AmazonDynamoDBResult
    {
        public Exception Exception { get; }

        public AmazonDynamoDBResult(Exception exception)
        {
            Exception = exception;
        }
    }

    public class AmazonDynamoDBResult<T> : AmazonDynamoDBResult
    {
        public T Result { get; }

        public AmazonDynamoDBResult(T result, Exception exception) : base(exception)
        {
            Result = result;
        }
    }

    public delegate void AmazonDynamoDBCallback(AmazonDynamoDBResult result);

    public delegate void AmazonDynamoDBCallback<T>(AmazonDynamoDBResult<T> result);
}
