// Stand-in written for this project: the callback overloads of the Unity build of the AWS SDK,
// handing on to the real package's Task methods. Each call counts as a background operation of
// the frame loop, and its callback runs on the loop's thread (EngineLoop.Post), never on a pool
// thread. A failure of the call becomes the result's Exception.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Amazon.DynamoDBv2.Model;
using Amazon.Runtime;
using UnityEngine;

namespace Amazon.DynamoDBv2
{
    internal static class BackgroundCall
    {
        // Counts engine resets: a call that ends after a reset belongs to the old world, so its
        // callback is dropped and it no longer counts as the loop's background operation.
        private static int generation;

        // The loop keeps its subscribers across resets, so this is added once.
        static BackgroundCall()
        {
            EngineLoop.Resetting += () => Interlocked.Increment(ref generation);
        }

        // Starts the call on this thread, and posts done(task, exception) to the loop thread
        // when it ends.
        internal static void Run<TTask>(Func<TTask> start, Action<TTask, Exception> done) where TTask : Task
        {
            int mine = Volatile.Read(ref generation);
            EngineLoop.BeginBackground();
            TTask task;
            try
            {
                task = start();
            }
            catch (Exception e)
            {
                EngineLoop.Post(() => done(null, e));
                EngineLoop.EndBackground();
                return;
            }
            task.ContinueWith(t =>
            {
                Exception error = null;
                if (t.IsFaulted)
                {
                    error = t.Exception.InnerExceptions.Count == 1 ? t.Exception.InnerException : t.Exception;
                }
                else if (t.IsCanceled)
                {
                    error = new TaskCanceledException(t);
                }
                if (Volatile.Read(ref generation) != mine) return;
                try
                {
                    EngineLoop.Post(() => done(task, error));
                }
                finally
                {
                    EngineLoop.EndBackground();
                }
            }, TaskScheduler.Default);
        }
    }

    public static class AmazonDynamoDBCallbackExtensions
    {
        public static void UpdateItemAsync(this IAmazonDynamoDB client, string tableName,
            Dictionary<string, AttributeValue> key, Dictionary<string, AttributeValueUpdate> attributeUpdates,
            ReturnValue returnValues, AmazonServiceCallback<UpdateItemRequest, UpdateItemResponse> callback)
        {
            UpdateItemRequest request = new UpdateItemRequest
            {
                TableName = tableName,
                Key = key,
                AttributeUpdates = attributeUpdates,
                ReturnValues = returnValues
            };
            BackgroundCall.Run(() => client.UpdateItemAsync(request), (task, error) =>
            {
                if (callback != null)
                {
                    callback(new AmazonServiceResult<UpdateItemRequest, UpdateItemResponse>(
                        error == null ? task.Result : null, error));
                }
            });
        }

        public static void QueryAsync(this IAmazonDynamoDB client, QueryRequest request,
            AmazonServiceCallback<QueryRequest, QueryResponse> callback)
        {
            BackgroundCall.Run(() => client.QueryAsync(request), (task, error) =>
            {
                if (callback != null)
                {
                    callback(new AmazonServiceResult<QueryRequest, QueryResponse>(
                        error == null ? task.Result : null, error));
                }
            });
        }
    }
}

namespace Amazon.DynamoDBv2.DataModel
{
    public static class DynamoDBContextCallbackExtensions
    {
        // The package keeps the item layout it made when the table's description could not be read
        // (no range key: every later call fails); the Unity build kept nothing after a failure. So
        // after a failed call the context's layouts go, and the next call reads the table again.
        private static void ForgetLayouts(DynamoDBContext context)
        {
            var cache = typeof(DynamoDBContext).GetProperty("StorageConfigCache", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            cache.SetValue(context, Activator.CreateInstance(cache.PropertyType, context));
        }

        public static void SaveAsync<T>(this DynamoDBContext context, T value, AmazonDynamoDBCallback callback)
        {
            BackgroundCall.Run(() => context.SaveAsync<T>(value), (task, error) =>
            {
                if (error != null) ForgetLayouts(context);
                if (callback != null)
                {
                    callback(new AmazonDynamoDBResult(error));
                }
            });
        }

        public static void LoadAsync<T>(this DynamoDBContext context, object hashKey, AmazonDynamoDBCallback<T> callback)
        {
            BackgroundCall.Run(() => context.LoadAsync<T>(hashKey), (task, error) =>
            {
                if (error != null) ForgetLayouts(context);
                if (callback != null)
                {
                    callback(new AmazonDynamoDBResult<T>(error == null ? task.Result : default(T), error));
                }
            });
        }

        public static void LoadAsync<T>(this DynamoDBContext context, object hashKey, object rangeKey, AmazonDynamoDBCallback<T> callback)
        {
            BackgroundCall.Run(() => context.LoadAsync<T>(hashKey, rangeKey), (task, error) =>
            {
                if (error != null) ForgetLayouts(context);
                if (callback != null)
                {
                    callback(new AmazonDynamoDBResult<T>(error == null ? task.Result : default(T), error));
                }
            });
        }
    }
}
