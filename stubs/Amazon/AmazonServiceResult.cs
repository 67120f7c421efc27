// Stand-in written for this project: the callback result of the Unity build of the AWS SDK,
// handed to the callback overloads of IAmazonDynamoDB (see DynamoDBCallbacks.cs).
using System;

namespace Amazon.Runtime
{
    public class AmazonServiceResult<TRequest, TResponse>
        where TRequest : AmazonWebServiceRequest
        where TResponse : AmazonWebServiceResponse
    {
        public TResponse Response { get; }
        public Exception Exception { get; }

        public AmazonServiceResult(TResponse response, Exception exception)
        {
            Response = response;
            Exception = exception;
        }
    }

    public delegate void AmazonServiceCallback<TRequest, TResponse>(AmazonServiceResult<TRequest, TResponse> responseObject)
        where TRequest : AmazonWebServiceRequest
        where TResponse : AmazonWebServiceResponse;
}
