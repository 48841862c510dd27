/*
 * Carries either a success value or an error string. Success and Failure start from default, so
 * the unused field keeps its default, and default(Result<T>) itself reads as a failure with a null
 * error.
 */
namespace Algorithms2
{
    internal struct Result<T>
    {
        public bool isSuccess;

        public T value;

        public string error;

        public static Result<T> Success(T value)
        {
            Result<T> result = default(Result<T>);
            result.isSuccess = true;
            result.value = value;
            return result;
        }

        public static Result<T> Failure(string error)
        {
            Result<T> result = default(Result<T>);
            result.isSuccess = false;
            result.error = error;
            return result;
        }
    }
}
