/*
 * Sets up in-app purchasing for six consumable products and reports each outcome to the player in
 * a UIDialog. Initialization is asynchronous: UnityPurchasing calls OnInitialized, which stores
 * the controller and extension provider, and purchases are possible only after that. BuyConsumable
 * records the requested id and starts the store purchase. The store then calls ProcessPurchase on
 * success, which runs the caller's one-shot action when the purchased id matches, or
 * OnPurchaseFailed otherwise. Restoring is supported only on Apple platforms.
 */
using UnityEngine;
using UnityEngine.Purchasing;
using System;

namespace Garveto
{
    public class UnityIAPManager : MonoBehaviour, IStoreListener
    {
        /// <summary>
        /// Both the controller and the extension provider are null until OnInitialized runs, and
        /// IsInitialized checks both.
        /// </summary>
        private IStoreController m_StoreController;
        private IExtensionProvider m_StoreExtensionProvider;

        /// <summary>
        /// Static, so it is shared by every instance; each BuyConsumable overwrites it with the
        /// last id requested.
        /// </summary>
        private static string kProductIDConsumable = "consumable";

        /// <summary>
        /// Reward callback, set by the caller before buying, run at most once by ProcessPurchase
        /// and then cleared.
        /// </summary>
        public Action action;

        /// <summary>
        /// Use this for initialization
        /// </summary>
        void Start()
        {
            // Avoids a second initialization request once the store has already answered.
            if (m_StoreController == null)
            {
                InitializePurchasing();
            }
        }

        public void InitializePurchasing()
        {
            if (IsInitialized())
            {
                return;
            }

            var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
            builder.Configure<IGooglePlayConfiguration>().SetPublicKey("YOUR_GOOGLE_PLAY_PUBLIC_KEY");
            // Each product's internal id ("1" to "6") maps to one store id, used for both the App
            // Store and Google Play; callers pass the internal id to BuyConsumable.
            builder.AddProduct("1", ProductType.Consumable,
                               new IDs() {
            { "com.zaltatia.mouseka_120", AppleAppStore.Name }, // AppStore
            { "com.zaltatia.mouseka_120", GooglePlay.Name },     // PlayStore
        });
            builder.AddProduct("2", ProductType.Consumable,
                               new IDs() {
            { "com.zaltatia.mouseka_480", AppleAppStore.Name }, // AppStore
            { "com.zaltatia.mouseka_480", GooglePlay.Name },     // PlayStore
        });
            builder.AddProduct("3", ProductType.Consumable,
                               new IDs() {
            { "com.zaltatia.mouseka_1200", AppleAppStore.Name }, // AppStore
            { "com.zaltatia.mouseka_1200", GooglePlay.Name },     // PlayStore
        });
            builder.AddProduct("4", ProductType.Consumable,
                               new IDs() {
            { "com.zaltatia.mouseka_3500", AppleAppStore.Name }, // AppStore
            { "com.zaltatia.mouseka_3500", GooglePlay.Name },     // PlayStore
        });
            builder.AddProduct("5", ProductType.Consumable,
                               new IDs() {
            { "com.zaltatia.mouseka_6800", AppleAppStore.Name }, // AppStore
            { "com.zaltatia.mouseka_6800", GooglePlay.Name },     // PlayStore
        });
            builder.AddProduct("6", ProductType.Consumable,
                               new IDs() {
            { "com.zaltatia.mouseka_9800", AppleAppStore.Name }, // AppStore
            { "com.zaltatia.mouseka_9800", GooglePlay.Name },     // PlayStore
        });
            // Returns before the store answers; the result arrives through OnInitialized or
            // OnInitializeFailed.
            UnityPurchasing.Initialize(this, builder);
        }

        private bool IsInitialized()
        {
            return m_StoreController != null && m_StoreExtensionProvider != null;
        }

        /// <summary>
        /// 消費アイテムの購入
        /// </summary>
        public void BuyConsumable(string shop_id)
        {
            // Stored first so that ProcessPurchase can tell whether the incoming purchase is the
            // one requested.
            kProductIDConsumable = shop_id;
            BuyProductID(shop_id);
        }

        private void BuyProductID(string productId)
        {
            try
            {
                if (IsInitialized())
                {
                    // Lookup is by internal id, so "3" finds the third product; an unknown id
                    // yields no product and the dialog below is shown.
                    Product product = m_StoreController.products.WithID(productId);
                    if (product != null && product.availableToPurchase)
                    {
                        m_StoreController.InitiatePurchase(product);
                    }
                    else
                    {
                        // Loading the dialog prefab first makes StateDialog.Instance available for
                        // the message.
                        Instantiate(Resources.Load("UIDialog"));
                        StateDialog.Instance.message.text =
                            "商品が見つからないよ" +
                            "\n" +
                            "お問い合わせしてね";
                    }
                }
                else
                {
                    Instantiate(Resources.Load("UIDialog"));
                    StateDialog.Instance.message.text =
                        "商品の準備ができていないよ(1)" +
                        "\n" +
                        "お問い合わせしてね";
                }
            }
            catch (Exception e)
            {
                // Any exception raised while starting the purchase is caught and its text is
                // appended to the dialog.
                Instantiate(Resources.Load("UIDialog"));
                StateDialog.Instance.message.text =
                    "購入に失敗したよ(1)" +
                    "\n\n" +
                    e;
            }
        }

        public void RestorePurchases()
        {
            if (!IsInitialized())
            {
                Instantiate(Resources.Load("UIDialog"));
                StateDialog.Instance.message.text =
                    "初期化されてないよ(2)" +
                    "\n" +
                    "お問い合わせしてね";
                return;
            }

            if (Application.platform == RuntimePlatform.IPhonePlayer ||
                Application.platform == RuntimePlatform.OSXPlayer)
            {
                var apple = m_StoreExtensionProvider.GetExtension<IAppleExtensions>();
                // The restore callback does nothing with its result, so no message follows a
                // restore.
                apple.RestoreTransactions(
                    (result) =>
                    {
                    });
            }
            else
            {
                Instantiate(Resources.Load("UIDialog"));
                StateDialog.Instance.message.text =
                    "このプラットフォームは" +
                    "\n\n" +
                    "サポート対象外です";
            }
        }

        public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
        {
            m_StoreController = controller;
            m_StoreExtensionProvider = extensions;
        }

        public void OnInitializeFailed(InitializationFailureReason error)
        {
            Instantiate(Resources.Load("UIDialog"));
            StateDialog.Instance.message.text =
                "初期化エラー" +
                "\n\n" +
                error;
        }

        public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
        {
            // Ordinal comparison, so the id must match exactly, including case.
            if (String.Equals(args.purchasedProduct.definition.id, kProductIDConsumable, StringComparison.Ordinal))
            {
                if (action != null)
                {
                    action();
                    action = null;
                }
            }
            // Complete is returned whether or not the id matched, so the store treats every
            // delivered purchase as finished.
            return PurchaseProcessingResult.Complete;
        }

        public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
        {
            Instantiate(Resources.Load("UIDialog"));

            // Compares the enum's name, so a cancellation by the player gets its own message.
            if (failureReason.ToString() == "UserCancelled")
            {
                StateDialog.Instance.message.text =
                    "購入をキャンセルしたよ";
            }
            else
            {
                StateDialog.Instance.message.text =
                    "購入に失敗したよ(2)" +
                    "\n\n" +
                    failureReason;
            }

            // The callback given to the dialog clears the shop's onPress flag, if a shop exists,
            // so the shop accepts input again.
            StateDialog.Instance.callback =
                () =>
            {
                if (StateShop.Instance != null)
                {
                    StateShop.Instance.onPress = false;
                }
            };
        }
    }
}
