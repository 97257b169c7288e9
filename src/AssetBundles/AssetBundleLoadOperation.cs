using System.Collections;

namespace AssetBundles
{
    /// <summary>
    /// An operation that can be yielded in a coroutine; it waits until IsDone. AssetBundleManager
    /// drives it by calling Update every frame.
    /// </summary>
    public abstract class AssetBundleLoadOperation : IEnumerator
    {
        public object Current
        {
            get { return null; }
        }

        public bool MoveNext()
        {
            return !IsDone();
        }

        public void Reset()
        {
        }

        /// <summary> Returns true while more Update calls are needed. </summary>
        public abstract bool Update();

        public abstract bool IsDone();
    }
}
