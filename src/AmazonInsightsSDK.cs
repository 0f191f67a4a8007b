using UnityEngine;

public class AmazonInsightsSDK : Singleton<AmazonInsightsSDK> {

    #if UNITY_ANDROID && AMAZON_VERSION

    private AndroidJavaObject amazonInsights;
    private bool isInitialized = false;
    private static AndroidJavaClass unityPlayer;
    private static AndroidJavaObject activity;
    private bool isVariablesReceived = false;

    public AmazonInsightsSDK(){
    }

    public bool IsVariablesReceived
    {
        get { return isVariablesReceived; }
    }

    public override void Init()
    {
        base.Init();

        if (Application.platform == RuntimePlatform.Android)
        {
            amazonInsights = new AndroidJavaObject("com.alsanix.amazoninsights.AmazonInsightsSDK");
            unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
        }
    }

    public void Initialize(string publicKey, string privateKey, bool allowEventCollection, bool allowWANDelivery){

        if (string.IsNullOrEmpty(publicKey) || string.IsNullOrEmpty(privateKey))
        {
            return;
        }

        if (Application.platform == RuntimePlatform.Android && !isInitialized)
        {
            amazonInsights.Call("SetPublicKey", new object[] { publicKey });
            amazonInsights.Call("SetPrivateKey", new object[] { privateKey });
            amazonInsights.Call("SetContext", new object[] { activity });
            amazonInsights.Call("SetGameObjectName", new object[] { gameObject.name });
            amazonInsights.Call("SetGameObjectMethodName", new object[] { "OnVariablesReceieve" });
            isInitialized = amazonInsights.Call<bool>("setABObject2");
            Singleton<iOSBinding>.instance.Log("*********** IsInited :" + isInitialized);
            isInitialized = true;
        }
    }
		
	public void GetProjectVariations(string projectName){
        if (Application.platform == RuntimePlatform.Android)
        {
            Singleton<iOSBinding>.instance.Log("C# Call of GetProjectVariations");

            if (!IsInitialized())
            {
                return;
            }
            amazonInsights.Call("GetProjectVariations", new object[] { projectName });
        }
	}
		

	public string GetVariableAsString(string projectName, string variableName, string defaultValue){

        if (Application.platform == RuntimePlatform.Android)
        {
            Singleton<iOSBinding>.instance.Log("C# Call of GetVariableAsString");

            if (!IsInitialized() || !ContainsVariable(projectName, variableName))
            {
                return defaultValue;
            }
            return amazonInsights.Call<string>("GetVariableAsString", new object[] { projectName, variableName, defaultValue });
        }
        return defaultValue;
	}
		
	public short GetVariableAsShort(string projectName, string variableName, short defaultValue){

        if (Application.platform == RuntimePlatform.Android)
        {
            Singleton<iOSBinding>.instance.Log("C# Call of GetVariableAsShort");

            if (!IsInitialized() || !ContainsVariable(projectName, variableName))
            {
                return defaultValue;
            }
            return amazonInsights.Call<short>("GetVariableAsShort", new object[] { projectName, variableName, defaultValue });
        }
        return defaultValue;
	}
		
	public long GetVariableAsLong(string projectName, string variableName, long defaultValue){

        if (Application.platform == RuntimePlatform.Android)
        {
            Singleton<iOSBinding>.instance.Log("C# Call of GetVariableAsLong");

            if (!IsInitialized() || !ContainsVariable(projectName, variableName))
            {
                return defaultValue;
            }
            return amazonInsights.Call<long>("GetVariableAsLong", new object[] { projectName, variableName, defaultValue });
        }
        return defaultValue;
	}
		
	public int GetVariableAsInt(string projectName, string variableName, int defaultValue){

        if (Application.platform == RuntimePlatform.Android)
        {
            Singleton<iOSBinding>.instance.Log("C# Call of GetVariableAsInt");

            if (!IsInitialized() || !ContainsVariable(projectName, variableName))
            {
                return defaultValue;
            }
            return amazonInsights.Call<int>("GetVariableAsInt", new object[] { projectName, variableName, defaultValue });
        }

        return defaultValue;
	}
		
	public float GetVariableAsFloat(string projectName, string variableName, float defaultValue){

        if (Application.platform == RuntimePlatform.Android)
        {
            Singleton<iOSBinding>.instance.Log("C# Call of GetVariableAsFloat");

            if (!IsInitialized() || !ContainsVariable(projectName, variableName))
            {
                return defaultValue;
            }
            return amazonInsights.Call<float>("GetVariableAsFloat", new object[] { projectName, variableName, defaultValue });
        }
        return defaultValue;
	}
		
	public double GetVariableAsDouble(string projectName, string variableName, double defaultValue){

        if (Application.platform == RuntimePlatform.Android)
        {
            Singleton<iOSBinding>.instance.Log("C# Call of GetVariableAsDouble");

            if (!IsInitialized() || !ContainsVariable(projectName, variableName))
            {
                return defaultValue;
            }
            return amazonInsights.Call<double>("GetVariableAsDouble", new object[] { projectName, variableName, defaultValue });
        }
        return defaultValue;
	}
		
	public bool GetVariableAsBoolean(string projectName, string variableName, bool defaultValue){

        if (Application.platform == RuntimePlatform.Android)
        {
            Singleton<iOSBinding>.instance.Log("C# Call of GetVariableAsBoolean");

            if (!IsInitialized() || !ContainsVariable(projectName, variableName))
            {
                return defaultValue;
            }
            return amazonInsights.Call<bool>("GetVariableAsBoolean", new object[] { projectName, variableName, defaultValue });
        }
        return defaultValue;
	}
		
	public bool ContainsVariable(string projectName, string variableName){

        if (Application.platform == RuntimePlatform.Android)
        {
            Singleton<iOSBinding>.instance.Log("C# Call of ContainsVariable");

            if (!IsInitialized() || !isVariablesReceived)
            {
                return false;
            }
            return amazonInsights.Call<bool>("ContainsVariable", new object[] { projectName, variableName });
        }

        return false;
	}
		
	public void RecordEvent(string eventName){

        if (Application.platform == RuntimePlatform.Android)
        {
            Singleton<iOSBinding>.instance.Log("C# Call of RecordEvent");

            if (!IsInitialized())
            {
                return;
            }
            amazonInsights.Call("RecordEvent", new object[] { eventName});
        }
	}
		
	public void SubmitEvent(){

        if (Application.platform == RuntimePlatform.Android)
        {
            Singleton<iOSBinding>.instance.Log("C# Call of SubmitEvent");
            
            if (!IsInitialized())
            {
                return;
            }
            amazonInsights.Call("SubmitEvent");
        }
	}

    private bool IsInitialized()
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            if (!isInitialized)
            {
                Singleton<iOSBinding>.instance.Log("------ AmazonInsightsSDK not Initialized ------");
                return false;
            }
            return true;
        }
        return false;
    }

    private void OnApplicationQuit()
    {
        SubmitEvent();
    }

    private void OnApplicationPause()
    {
        SubmitEvent();
    }

    public void OnVariablesReceieve(string response)
    {
        isVariablesReceived = true;
        Singleton<NotificationCenter>.instance.PostNotification(this, "OnVariablesReceieved");
    }

    #endif
}
