/*
 * Adapts an Android Java purchase object to ICustomInAppPurchase, forwarding each call to the Java
 * method by name over JNI. It also declares an attribute whose constructor ignores its argument.
 */
using System;
using UnityEngine;
using GoogleMobileAds.Android;

namespace GoogleMobileAds.Android
{
    internal class CustomInAppPurchase : GoogleMobileAds.Api.ICustomInAppPurchase
    {
        private AndroidJavaObject purchase;

        public CustomInAppPurchase(AndroidJavaObject purchase)
        {
            this.purchase = purchase;
        }

        public string ProductId
        {
            get
            {
                // Each read makes a fresh Java call; the result is not cached.
                return purchase.Call<string>("getProductId");
            }
        }

        public void RecordResolution(GoogleMobileAds.Api.PurchaseResolutionType resolution)
        {
            // The enum crosses to Java as its numeric value.
            purchase.Call("recordResolution", (int)resolution);
        }
    }
}
public sealed class MonoPInvokeCallbackAttribute : System.Attribute
{
    public MonoPInvokeCallbackAttribute(Type type) { }
}
