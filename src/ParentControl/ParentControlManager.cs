using UnityEngine;
using System;
using System.Collections;

namespace ParentControl
{
    /// <summary>
    /// Puts a parental check scene in front of guarded actions. Only one check can run at a time.
    /// </summary>
    public class ParentControlManager : Singleton<ParentControlManager>
    {
        public bool initialized = false;
        public bool processing = false;

        public bool parentControlEnabled = true;

        Action onInit = null;
        bool loading = false;
        Action onParentControlSuccess = null;
        Action onParentControlFail = null;

        /// <summary>
        /// Init Parent Controller. Call this once on app start.
        /// </summary>
        /// <param name="onFinish">Called when initialization complete or if initialized</param>
        public void Init( Action onFinish )
        {
            base.Init();
            // Always forced to true here, so the disabled branches below act only if the flag is
            // changed after Init.
            parentControlEnabled = true;

            // Calls onFinish at once when the scene is already loaded. Otherwise it is stored and
            // called after the load, either by the coroutine or by OnParentControlReady, whichever
            // comes first; each clears onInit after calling it.
            if (initialized || !parentControlEnabled)
            {
                if (onFinish != null)
                {
                    onFinish();
                }
            }
            else
            {
                if (onFinish != null)
                {
                    onInit += onFinish;
                }

                // Calls made before loading finishes share the one additive load and add to the
                // stored callback.
                if (!loading)
                {
                    loading = true;
                    StartCoroutine( ParentControlInitialise() );
                }
            }
        }


        /// <summary>
        /// Coroutine to initialize the parent controller
        /// </summary>
        /// <returns>The control initialise.</returns>
        public IEnumerator ParentControlInitialise()
        {
            AsyncOperation asyncOp = Application.LoadLevelAdditiveAsync("ParentControl");

            while (asyncOp.isDone == false)
            {
                yield return null;
            }

            initialized = true;
            loading = false;

            if (onInit != null)
            {
                onInit();
                onInit = null;
            }
        }


        /// <summary>
        /// Displays the parent control and callbacks onSuccess / OnFail
        /// </summary>
        /// <param name="pctype">Type of parent control, correct answer can be Sum, Multiply, Subtract or Divide</param>
        /// <param name="onSuccess">On success callback.method will be called as soon as the parent gets successfull answer.</param>
        /// <param name="onFail">On fail callback.This method will be called if anything goes wrong with the parent control.</param>
        public void ShowParentControl( EnvironmentType pctype, Action onSuccess, Action onFail = null, bool withFace = false )
        {
            // A check already in progress makes the new request fail at once, instead of queueing
            // it.
            if (processing )
            {
                if (onFail != null)
                {
                    onFail();
                }
                return;
            }

            Init(delegate()
            {
                // onSuccess is not null-checked here, unlike elsewhere.
                if(!parentControlEnabled)
                {
                    onSuccess();
                    return;
                }

                if (initialized && !processing)
                {
                    if (onSuccess != null)
                    {
                        onParentControlSuccess = onSuccess;
                    }
                    if (onFail != null)
                    {
                        onParentControlFail = onFail;
                    }

                    // processing is set before Show, so a second request made during showing is
                    // rejected.
                    ControlStart();
                    ParentControl.Show(pctype);
				}
				else
				{
					if (onFail != null)
					{
						onFail();
					}
				}
			});

        }


        void ControlStart()
        {
            processing = true;
        }

        void ControlDone()
        {
            processing = false;
            onParentControlSuccess = null;
            onParentControlFail = null;
        }

        /// <summary>
        /// Result events go through these handlers only while this component is enabled.
        /// </summary>
        private void OnEnable()
        {
            ParentControl.onParentControlReady += OnParentControlReady;
            ParentControl.onParentControlFailed += OnFailed;
            ParentControl.onParentControlSuccessed += OnSuccessed;
        }

        private void OnDisable()
        {
            ParentControl.onParentControlReady -= OnParentControlReady;
            ParentControl.onParentControlFailed -= OnFailed;
            ParentControl.onParentControlSuccessed -= OnSuccessed;
        }

        //***** Parent Control Callbacks *****//

        void OnParentControlReady( bool state )
        {
            // The control scene can report a state of false, which makes the next
            // ShowParentControl fail instead of showing.
            initialized = state;

            if (onInit != null)
            {
                onInit();
                onInit = null;
            }
        }

        void OnSuccessed()
        {
            if (onParentControlSuccess != null)
            {
                onParentControlSuccess();
            }

            // Callbacks are cleared after the result is delivered, so each request gets at most
            // one result.
            ControlDone();
        }

        void OnFailed()
        {
            if (onParentControlFail != null)
            {
                onParentControlFail();
            }

            ControlDone();
        }

    }
}
