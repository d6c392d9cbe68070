// Stand-in for Play services tasks (.NET for Android's binding, Android.Gms.Tasks): a task that is complete when it
// is handed out and calls each success listener on the main looper, as the default main-thread executor does.
namespace Android.Gms.Tasks
{
    public interface IOnSuccessListener : Android.Runtime.IJavaObject
    {
        void OnSuccess(Java.Lang.Object result);
    }

    public class Task : Java.Lang.Object
    {
        private readonly Java.Lang.Object result;
        internal Task(Java.Lang.Object result) { this.result = result; }

        public Task AddOnSuccessListener(IOnSuccessListener listener)
        {
            StandIn.Phone.Post(() => listener.OnSuccess(result));
            return this;
        }
    }
}
