// Stand-in written for this project: the callback result of the Unity build of the AWS SDK,
// handed to the callback overloads of IAmazonDynamoDB (see DynamoDBCallbacks.cs).
using System;

namespace Amazon.Runtime
{
    public class AmazonServiceResult<TRequest, TResponse>
        where TRequest : AmazonWebServiceRequest
        where TResponse : AmazonWebServiceResponse
    {
        public TRequest Request { get; internal set; }
        public TResponse Response { get; internal set; }
        public Exception Exception { get; internal set; }

        public AmazonServiceResult(TRequest request, TResponse response, Exception exception)
        {
            Request = request;
            Response = response;
            Exception = exception;
        }
    }

    public delegate void AmazonServiceCallback<TRequest, TResponse>(AmazonServiceResult<TRequest, TResponse> responseObject)
        where TRequest : AmazonWebServiceRequest
        where TResponse : AmazonWebServiceResponse;
}
