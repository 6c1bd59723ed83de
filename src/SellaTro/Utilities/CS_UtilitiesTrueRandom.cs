// Make use of TrueRandom.org or internal

#region Using
using Crosstales.TrueRandom;
using UnityEngine;
using UnityEngine.Events;
#endregion
namespace SellaTro.Utilities
{
    /// <summary>
    /// Keeps one live instance in the scene, reachable through CS_UtilitiesTrueRandomInstance;
    /// later copies remove themselves.
    /// </summary>
    public class CS_UtilitiesTrueRandom : MonoBehaviour
    {
        #region Variables


        public static CS_UtilitiesTrueRandom CS_UtilitiesTrueRandomInstance;

        #endregion

        #region Methods

        private void Awake()
        {
            // The first instance to wake claims the static slot; any other instance destroys its
            // whole GameObject, not just this component.
            if (CS_UtilitiesTrueRandomInstance == null)
                CS_UtilitiesTrueRandomInstance = this;
            else if (CS_UtilitiesTrueRandomInstance != this)
                Destroy(gameObject);
        }

        /// <summary>
        ///     Creates a coroutine for a random integer number
        /// </summary>
        /// <returns></returns>
        public System.Collections.IEnumerator GetRandomIntegerWait(int _FromInteger, int _ToInteger, bool _UseRandomORG, UnityAction<bool, int[]> _Finished)
        {
            // Cleared only inside the callback, so the coroutine keeps yielding one frame at a
            // time until a result arrives, and forever if the callback is never called.
            bool _Waiting = true;
            GetRandomInteger(_FromInteger, _ToInteger, _UseRandomORG, (_Success, _RandomInt) =>
            { _Finished?.Invoke(_Success, _RandomInt); _Waiting = false; });
            while (_Waiting)
                yield return null;
        }

        /// <summary>
        ///     Returns a random integer number
        /// </summary>
        /// <returns></returns>
        public void GetRandomInteger(int _FromInteger, int _ToInteger, bool _UseRandomORG, UnityAction<bool, int[]> _Finished)
        {
            // Both bounds are inclusive. An equal pair returns that single value without any
            // request, and a reversed pair reports failure with a null array.
            if (_FromInteger < _ToInteger)
            {
                // The service path answers later through the TRManager event; the local path calls
                // _Finished before this method returns.
                if (_UseRandomORG)
                    new RandomIntegersClass(_FromInteger, _ToInteger, 1, _Finished);
                else
                    _Finished?.Invoke(true, new [] { UnityEngine.Random.Range(_FromInteger, _ToInteger + 1) });
            }
            else if (_FromInteger == _ToInteger)
                _Finished?.Invoke(true, new int[] { _FromInteger });
            else
                _Finished?.Invoke(false, null);
        }

        /// <summary>
        ///     Creates a coroutine that returns a random number of intergers of a certain range of numbers.
        /// </summary>
        /// <returns></returns>
        public System.Collections.IEnumerator GetRandomIntegersWait(int _FromInteger, int _ToInteger, int _NumberOfInts, bool _UseRandomORG, UnityAction<bool, int[]> _Finished)
        {
            // Same wait pattern as GetRandomIntegerWait: the coroutine ends on the frame after the
            // callback runs.
            bool _Waiting = true;
            GetRandomIntegers(_FromInteger, _ToInteger, _NumberOfInts, _UseRandomORG, (_Success, _RandomInt) => 
                { _Finished?.Invoke(_Success, _RandomInt); _Waiting = false; }
            );
            while (_Waiting)
                yield return null;
        }

        /// <summary>
        ///     Returns a random number of intergers of a certain range of numbers (ie: 0-9)
        /// </summary>
        /// <returns></returns>
        public void GetRandomIntegers(int _FromInteger, int _ToInteger, int _NumberOfInts, bool _UseRandomORG, UnityAction<bool, int[]> _Finished)
        {
            // When the bounds are equal, every requested value is that bound.
            if (_FromInteger < _ToInteger)
            {
                if (_UseRandomORG)
                    new RandomIntegersClass(_FromInteger, _ToInteger, _NumberOfInts, _Finished);
                else
                {
                    // A negative _NumberOfInts throws here; zero yields an empty array that is
                    // still reported as success.
                    int[] _RandomInt = new int[_NumberOfInts];
                    for (int i = 0; i < _NumberOfInts; i++)
                        _RandomInt[i] = UnityEngine.Random.Range(_FromInteger, _ToInteger + 1);
                        
                    _Finished?.Invoke(true, _RandomInt);
                }
            }
            else if (_FromInteger == _ToInteger)
                _Finished?.Invoke(true, System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Repeat(_FromInteger, _NumberOfInts)));
            else
                _Finished?.Invoke(false, null);
        }

        /// <summary>
        ///     Class for managing the TrueRandom Global Manager response.
        ///     Internal class for CS_UtilitiesTrueRandom.
        /// </summary>
        private class RandomIntegersClass
        {
            #region Private local variables 

            private string Identifier;
            private UnityAction<bool, int[]> Finished = null;

            #endregion

            #region Constructor and Destructor 

            /// <summary>
            ///     Constructor for generating a Coroutine that creates a random integer number
            /// </summary>
            public RandomIntegersClass(int _FromInteger, int _ToInteger, int _NumberOfInts, UnityAction<bool, int[]> _Finished)
            {
                // Subscribing before the request is sent means a result raised during
                // GenerateInteger is not missed.
                TRManager.Instance.OnGenerateIntegerFinished += RandomReceived;
                Finished = _Finished;
                Identifier = TRManager.Instance.GenerateInteger(_FromInteger, _ToInteger, _NumberOfInts, null);
            }

            /// <summary>
            ///     Deconstructor to remove event handler connection.
            /// </summary>
            /// <returns></returns>
            ~RandomIntegersClass()
            {
                // Runs only when the garbage collector finalizes the object, and on the finalizer
                // thread rather than Unity's main thread.
                TRManager.Instance.OnGenerateIntegerFinished -= RandomReceived;
            }

            #endregion

            #region Private methods

            /// <summary>
            ///     Method to return the random integer value back to the caller.
            /// </summary>
            private void RandomReceived(System.Collections.Generic.List<int> _RandomInts, string _IDs)
            {
                // Every pending request receives every result, so the identifier check decides
                // which caller gets it.
                if (_IDs == Identifier)
                {
                    // An empty list counts as failure, so callers get null instead of an empty
                    // array.
                    if (_RandomInts.Count > 0)
                        Finished.Invoke(true, _RandomInts.ToArray());
                    else
                        Finished.Invoke(false, null);

                    // Unsubscribing drops the manager's reference to this object, so after its one
                    // answer it can be collected.
                    TRManager.Instance.OnGenerateIntegerFinished -= RandomReceived;
                }
            } 

            #endregion
        }

        #endregion
    }
}
