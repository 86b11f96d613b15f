/*
 * Hands every caller one shared IHomeInterface, taken from BralezaHome.instance.
 */
using UnityEngine;
using mitevex.sdk;

/**
 * 此类用于统一返回SDK对应的Static实例
 */
namespace mitevex.sdk
{
    public class SDKFactory
    {
        /// <summary>
        /// This is set once, when the class initializes, and is never reassigned.
        /// </summary>
        static IHomeInterface sdk = BralezaHome.instance;

        public SDKFactory()
        {

        }

        public static IHomeInterface getInterface
        {
            get
            {
                return sdk;
            }
        }
    }
}
