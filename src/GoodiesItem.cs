using UnityEngine;
using System.Collections;

public class GoodiesItem : MonoBehaviour {
	public int 		m_OptionID = -1;
	public float	m_SecondsBetweenUse = 0;
	
	public bool		m_AlwaysActive	= false;
	public bool		m_DisableEndOfLevel	= false;
			
	public SpriteText	m_CostText;
	public SpriteText   m_Description;
	public SpriteText   m_Title;

	public GameObject   m_BtnCanBuy; // Show buy button.
	public GameObject   m_BtnCanUse; // Show Use button.
	public GameObject	m_BtnDepRequired; // Need to buy base item first.
	public GameObject   m_BtnCooldown; // Has already been used, disallow use.
	public GameObject	m_BtnActive;		// Already being used.
	public GameObject	m_BtnCantUse;   // Can't use some particular time.
	
	public UIProgressBar m_ProgressBar;
	public GameObject m_LockIcon;
	
	public string m_GoodiesPanelName = "Goodies-Select-Panel";
	public string m_ExtrasPanelName	 = "Panel-Extras";
	public string m_ExtrasTabName 	 = "Tab-Extras";
	
	public BasicEffect m_FXBuySuccess;
	public BasicEffect m_FXBuyFail;
	
	private bool m_Init = false;
	private int m_ParentID = -1;
	
	public string m_IapId {
		// Store product id built from the option id, e.g. option 12 gives "bounce.option12".
		get { return "bounce.option" +m_OptionID; }
	}
	
	IEnumerator Start() {
		yield return null;
		
		if(IAPInterface.canMakePayments()){
			// The key is set straight after the request, so restore is asked at most once per
			// install, even if it fails, and only by the first item to get here.
			if(!PlayerPrefs.HasKey("RestoredPurchases")){
				IAPInterface.requestPreviousPurchases(OnRestoreItem, OnFinishedRestore, OnErrorRestoring);
				PlayerPrefs.SetInt("RestoredPurchases",1);
				PlayerPrefs.Save();
			}
		}
	}
	
	private void OnEnable() {
		Messenger.AddListener(gameObject, "UpdateItems", OnUpdateItems);	
		Messenger<int>.AddListener(gameObject, "AddOption", OnAddOption);		
		Messenger<int>.AddListener(gameObject, "DisableOption", OnDisableOption);				
		Messenger<string>.AddListener(gameObject, "RestorePurchase", OnRestorePurchase);							
		// Deferred through Invoke, so the refresh runs after this enable call returns rather than
		// inside it.
		Invoke("OnUpdateItems", 0.001f);
	}
	
	private void OnDisable() {
		Messenger.RemoveListener(gameObject, "UpdateItems", OnUpdateItems);	
		Messenger<int>.RemoveListener(gameObject, "AddOption", OnAddOption);
		Messenger<int>.RemoveListener(gameObject, "DisableOption", OnDisableOption);					
		Messenger<string>.RemoveListener(gameObject, "RestorePurchase", OnRestorePurchase);											
	}
	
	private void OnAddOption(ref int Option) {
		// Only items whose parent was just added refresh, so buying a base item unlocks its
		// dependents.
		if(Option == m_ParentID) {
			Invoke("OnUpdateItems", 0.001f);
		}
	}
	
	private void OnDisableOption(ref int OptionID) {
		if(OptionID == m_OptionID) {
			DisableItem();
		}
	}
	
	private void OnUpdateItems() {
		// Guards the deferred refresh if this component was disabled before it fired.
		if(!enabled) {
			return;	
		}
		
		PlayerOptionParser.Option thisOption = null;		
		// GetOption fills thisOption by ref; it stays null if no listener knows this id.
		Messenger<int,PlayerOptionParser.Option>.BroadcastToAllListeners("GetOption", ref m_OptionID, ref thisOption);
		
		if(thisOption != null) {
			m_ParentID = thisOption.ParentOptionID;
			UpdateItem(thisOption);
		} else {
			// Unknown option: hide every state button, then show a cooldown if a use time is
			// reported.
			EnableSingleButton(null);
			// Try and start the update the timer.
			UpdateTimer();
		}
	}
	
	private void DisableItem() {
		// If enabled, this item can no longer be activatd or "in use"
		if(null != m_BtnActive) {
			// Active swaps back to Use only when it is currently showing.
			if(m_BtnActive.active) {
				m_BtnActive.SetActiveRecursively(false);
				m_BtnCanUse.SetActiveRecursively(true);
			}
		}
	}
	
	private void UpdateItem(PlayerOptionParser.Option Option) {
		if(Option == null) {
			EnableSingleButton(null);
			return;
		}
		
		// An id of -1 skips all button logic, but m_Init is still refreshed at the end.
		if(Option.OptionID != -1) {
			
			bool keepgoing = true;
			
			// If we haven't initilized yet and the store is marked as being
			// activate then set all the labels.
			if(!m_Init) {
				if(null != m_Title) {
					m_Title.Text = Option.Title;
				}
				if(null != m_Description) {
					m_Description.Text = Option.Description;
				}
				
				if(null != m_CostText) {
					if(Option.Cost > 0) {
						bool storeOK = false;	
						Messenger<bool>.BroadcastToAllListeners("IsStoreActive", ref storeOK);						
						if(storeOK) {
							// Cost is in hundredths, e.g. 199 shows as 1.99 in the current
							// culture's currency format; on mobile the store price replaces it.
							float cost = (float)Option.Cost / 100.0f;
							m_CostText.Text = string.Format ("{0:c}", cost);
							
							// Mobile stores, get item price.
							if(Application.platform == RuntimePlatform.IPhonePlayer || 
								Application.platform == RuntimePlatform.Android) {
								IAPInterface.requestProductData(m_IapId, OnProductData);
								
								// On mobile, if payments are unavailable the item shows Can't Use.
								keepgoing = IAPInterface.canMakePayments();
							}						
						} else {
							keepgoing = false;
						}
					} else {
						m_CostText.Text = Option.CostBang.ToString();	
					}
				}
			}
			
			if(keepgoing) {
				// We need to figure out what to show
				int lastTimeUsed = -1;
				// A lastTimeUsed of -1 means the player does not own this option.
				Messenger<int, int>.BroadcastToAllListeners("CanPlayerUse", ref Option.OptionID, ref lastTimeUsed);
				
				if(lastTimeUsed == -1 && Option.AutoSet == false) {
					// This option hasn't been used
					if(Option.ParentOptionID != -1) {
						int hasParent = -1;
						// hasParent other than -1 means the parent option is owned.
						Messenger<int, int>.BroadcastToAllListeners("CanPlayerUse", ref Option.ParentOptionID, ref hasParent);
						
						if(hasParent != -1) {
							// Show buy,
							EnableSingleButton(m_BtnCanBuy);
						} else {
							// Stays at its defaults if no listener fills it.
							PlayerOptionParser.Option parentOption = new PlayerOptionParser.Option();
							Messenger<int,PlayerOptionParser.Option>.BroadcastToAllListeners("GetOption", ref Option.ParentOptionID, ref parentOption);
							// An auto-set parent counts as owned, so buying is allowed.
							if(parentOption.AutoSet) {
								EnableSingleButton(m_BtnCanBuy);
							} else {
								EnableSingleButton(m_BtnDepRequired);
							}
						}
					} else {
						// Show buy
						EnableSingleButton(m_BtnCanBuy);
					}
				} else {
					// We've used this option at one point in time, check if it's active or the cooldown has expired
					int outfitID = 0;
					Messenger<int>.BroadcastToAllListeners("GetCharacter", ref outfitID);
					int skinID = 0;
					Messenger<int>.BroadcastToAllListeners("GetSkin", ref skinID);
					int bubbleID = 0;
					Messenger<int>.BroadcastToAllListeners("GetBubbleSkin", ref bubbleID);
					
					// A skin of 0 means no outfit, so a character is active only when no outfit is
					// worn over it. Store items without a coin reward stay active.
					if((outfitID == m_OptionID && skinID == 0) || (Option.Cost > 0 && Option.RewardBang == 0)) { 
						// This options outfit ID is where we're at, or it's a puchasable item with no reward
						// it'll just stay as the current active item forever. (ex: No Ads.) 
						EnableSingleButton(m_BtnActive);
					} else if(skinID == m_OptionID || bubbleID == m_OptionID || m_AlwaysActive) {
						// This option is the current skin / outfit..
						EnableSingleButton(m_BtnActive);
					} else if( m_SecondsBetweenUse > 0 && lastTimeUsed > 0 && ((Utilities.GetSeconds() - lastTimeUsed) < m_SecondsBetweenUse )) {
						// Wait a few seconds between uses or time until
						// usage is allowed again.
						if(Option.Type == "extra") { // Only Buyable items have read-out cool-downs.
							EnableSingleButton(m_BtnCooldown);
							UpdateTimer();
						}
					} else {
						// This option hasn't been used, show it's Use button.
						CancelInvoke("UpdateTimer");
						
						if(Option.Type == "extra") {
							EnableUseButton();														
						} else {
							EnableSingleButton(m_BtnCanUse);
						}
						
						if(null != m_ProgressBar) {
							m_ProgressBar.Value = 1.0f;
						}
					}
				
					// EnableSingleButton always turns the lock on, so owned items hide it again
					// here.
					if(null != m_LockIcon) {
						m_LockIcon.SetActiveRecursively(false);
					}
				}
			} else {
				EnableSingleButton(m_BtnCantUse);
			}
		}
		
		// IsStoreActive writes m_Init by ref; while the store is inactive, the labels are set
		// again on the next update.
		Messenger<bool>.BroadcastToAllListeners("IsStoreActive", ref m_Init);
	}
	
	private void UpdateTimer() {
		// Stops the repeating timer once the item's object is inactive.
		if(!gameObject.active) {
			CancelInvoke("UpdateTimer");
			return;
		}
		
		int lastTimeUsed = -1;
		Messenger<int, int>.BroadcastToAllListeners("CanPlayerUse", ref m_OptionID, ref lastTimeUsed);
		
		if(lastTimeUsed != -1) {
			if(m_SecondsBetweenUse > 0 && lastTimeUsed > 0 && ((Utilities.GetSeconds() - lastTimeUsed) < m_SecondsBetweenUse )) {
				if(null != m_BtnCooldown) {

					if(!m_BtnCooldown.active) {
						m_BtnCooldown.SetActiveRecursively(true);		
					}
					
					SpriteText[] textFields = m_BtnCooldown.GetComponentsInChildren<SpriteText>();
						
					// With two or more texts the second gets the countdown, with one that one,
					// with none nothing.
					int index = -1;
					if(textFields.Length > 1) {
						index = 1;
					} else if(textFields.Length == 1) {
						index = 0;
					}
					
					if(index > -1) {
						// Remaining time = interval - elapsed, e.g. 300 - 75 = 225 s shows
						// "03:45". Only minutes and seconds are shown, so 3700 s shows "01:40".
						System.TimeSpan ts = new System.TimeSpan(0,0,(int)(m_SecondsBetweenUse - (Utilities.GetSeconds() - lastTimeUsed)));
						textFields[index].Text = string.Format ("{0:00}:{1:00}", ts.Minutes, ts.Seconds);
					}
				}
				
				// Update progress bar
				float progress = (Utilities.GetSeconds() - lastTimeUsed) / m_SecondsBetweenUse;
				if(null != m_ProgressBar) {

					m_ProgressBar.Value = progress;
				}
				
				// Keep checking!
				if(!IsInvoking("UpdateTimer")) {
					// Started once; it repeats every second until the cooldown ends or the object
					// goes inactive.
					InvokeRepeating("UpdateTimer", 0.0f, 1.0f);
				}
			} else {
				// Cool down is over, show the usable button.
				CancelInvoke("UpdateTimer");
				EnableUseButton();
				
				if(null != m_ProgressBar) {
					m_ProgressBar.Value = 1.0f;
				}
			}
			
			if(null != m_LockIcon) {
				m_LockIcon.SetActiveRecursively(false);
			}
		} 
	}
	
	private void EnableUseButton()
	{
		bool isSuccessActive = false;
		Messenger<bool>.BroadcastToAllListeners("IsSuccessActive", ref isSuccessActive);
		
		// On the start menu, or at level success when m_DisableEndOfLevel is set, the item shows
		// Can't Use.
		if(Application.loadedLevelName == "Start-Menu" || (m_DisableEndOfLevel && isSuccessActive ) ) {
			EnableSingleButton(m_BtnCantUse);
		} else {
			EnableSingleButton(m_BtnCanUse);
		}
	}
	
	/// <summary>
	/// Shows at most one of the six state buttons; null hides them all. It also turns the lock icon
	/// on and resets progress to 0.
	/// </summary>
	private void EnableSingleButton(GameObject Button) {
		
		// Turn off all other buttons that shouldn't be on.
		if(null != m_BtnCanBuy) {
			if(Button != m_BtnCanBuy && m_BtnCanBuy.active) {
				m_BtnCanBuy.SetActiveRecursively(false);
			}
		}
		if(null != m_BtnCanUse) {
			if(Button != m_BtnCanUse && m_BtnCanUse.active) {
				m_BtnCanUse.SetActiveRecursively(false);
			}			
		}
		if(null != m_BtnDepRequired) {
			if(Button != m_BtnDepRequired && m_BtnDepRequired.active) {
				m_BtnDepRequired.SetActiveRecursively(false);
			}			
		}
		if(null != m_BtnCooldown) {
			if(Button != m_BtnCooldown && m_BtnCooldown.active) {
				m_BtnCooldown.SetActiveRecursively(false);
			}			
		}
		if(null != m_BtnActive) {
			if(Button != m_BtnActive && m_BtnActive.active) {
				m_BtnActive.SetActiveRecursively(false);
			}			
		}
		if(null != m_BtnCantUse) {
			if(Button != m_BtnCantUse && m_BtnCantUse.active) {
				m_BtnCantUse.SetActiveRecursively(false);	
			}
		}
		
		if(null != Button) {
			if(!Button.active) {
				Button.SetActiveRecursively(true);	
			}
		}
		
		// No bar unless there's a time restriction.
		if(null != m_LockIcon) {
			m_LockIcon.SetActiveRecursively(true);
		}
		
		if(null != m_ProgressBar) {
			m_ProgressBar.Value = 0.0f;
		}	
	}
	
	// Can we buy it? Yes, do nothing else go ahead.
	public void OnBuy() {
		// Check if we have enough 'Bang's
		int bangs = 0;
		Messenger<int>.BroadcastToAllListeners("GetCoins", ref bangs);
		
		PlayerOptionParser.Option Option = new PlayerOptionParser.Option();
		Messenger<int,PlayerOptionParser.Option>.BroadcastToAllListeners("GetOption", ref m_OptionID, ref Option);
		// A cost in hundredths means a store purchase; otherwise coins are spent. The loading
		// indicator stays on until a store callback calls StoreKitStopListening.
		if(Option.Cost > 0) {
			// buy using the store money.
			bool value = true;
			Messenger<bool>.BroadcastToAllListeners("ToggleGoodiesLoading", ref value);
			
			IAPInterface.purchaseProduct(m_IapId, OnPurchaseSuccess, OnPurchaseFailed, OnPurchaseCancelled);
		} else if(bangs >= Option.CostBang) {
			// Plays a sfx
			if(null != m_FXBuySuccess) {
				BasicEffect.PlayEffect(gameObject, m_FXBuySuccess);
			}
			
			// Negated so AddCoins subtracts, e.g. CostBang 50 gives -50. The log records this
			// negative amount.
			int amount = Option.CostBang * -1;
			Messenger<int>.BroadcastToAllListeners("AddCoins", ref amount);
			Messenger<int>.BroadcastToAllListeners("AddOption", ref m_OptionID);
			UpdateItem(Option);
			
			// Log the purchase.
			
			var logevent = new System.Collections.Generic.Dictionary<string,string>();
			logevent.Add("Coins", amount.ToString());
			logevent.Add ("OptionID", m_OptionID.ToString());
			logevent.Add ("Option", Option.Title);
			MetricsInterface.logEventWithParameters("BuyItem",logevent);
		
		} else if(bangs < Option.CostBang) {
			// Not enough coins!
			if(null != m_FXBuyFail) {
				BasicEffect.PlayEffect(gameObject, m_FXBuyFail);
			}
			// Notify user, unless on the Amazon store.
			if(!PlatformExtraInfo.IsAmazonStore()) {
				Messenger.BroadcastToAllListeners("PromptToBuyCoins");	
			}
		}
	}
	
	public void OnConditionalUse() {
		// If the needed parent is not being used.
		int hasParent = -1;
		// Checks ownership of this item itself. If it is not owned, the goodies panel and the
		// extras tab are brought up by object name.
		Messenger<int,int>.BroadcastToAllListeners("CanPlayerUse", ref m_OptionID, ref hasParent);
		if(hasParent == -1) {
			// Show buy
			GameObject panelManager = GameObject.Find("Panel-Manager");
			if(null != panelManager) {
				panelManager.GetComponent<UIPanelManager>().BringIn(m_GoodiesPanelName);
				
				GameObject tabPanelManager = GameObject.Find("Tab-Panel-Manager");
				if(null != tabPanelManager) {
					UIPanelManager manager = tabPanelManager.GetComponent<UIPanelManager>();
					manager.BringIn(m_ExtrasPanelName, UIPanelManager.MENU_DIRECTION.Forwards);

					GameObject extrasPanel = GameObject.Find(m_ExtrasPanelName);
					if(null != extrasPanel) {
						// Scroll to the top, so we can see were the items moved.
						UIScrollList scrollListRef = extrasPanel.GetComponentInChildren<UIScrollList>();
						scrollListRef.ScrollListTo(0f);
					}
					
					// Switch panels.
					GameObject tabObject = GameObject.Find(m_ExtrasTabName);
					if(null != tabObject) {
						UIPanelTab tab = tabObject.GetComponent<UIPanelTab>();
						tab.Value = true;
					}
				}
			}
		} else {
			// Is the cooldown over!? if so process it, otherwise just jump to the start screen.
			int lastTimeUsed = -1;
			Messenger<int, int>.BroadcastToAllListeners("CanPlayerUse", ref m_OptionID, ref lastTimeUsed);
			// Runs when there is no cooldown, no recorded use time, or the interval has elapsed.
			// Otherwise nothing happens.
			if(	m_SecondsBetweenUse <= 0 || 
				lastTimeUsed <= 0 || 
				((Utilities.GetSeconds() - lastTimeUsed) >= m_SecondsBetweenUse )) {
			
				// Process
				Messenger<int>.BroadcastToAllListeners("UseOption", ref m_OptionID);

				// Jump back to start screen.
				GameObject panelManager = GameObject.Find("Panel-Manager");
				if(null != panelManager) {
					// Panel index 0 is the start screen.
					panelManager.GetComponent<UIPanelManager>().BringIn(0);
				}
			}
		}
	}
	
	// Process the item, and log the items that get used.
	public void OnUse() {
		PlayerOptionParser.Option Option = new PlayerOptionParser.Option();
		Messenger<int,PlayerOptionParser.Option>.BroadcastToAllListeners("GetOption", ref m_OptionID, ref Option);
		
		if(Option.OptionID != -1) {
			if(Option.Type == "outfit") {
				// remove existing outfits
				int curOutfit = 0;
				Messenger<int>.BroadcastToAllListeners("GetSkin", ref curOutfit );
				// The current skin and character both get DisableOption, so their Active buttons
				// go back to Use.
				Messenger<int>.BroadcastToAllListeners("DisableOption", ref curOutfit );	
	
				// remove existing character
				Messenger<int>.BroadcastToAllListeners("GetCharacter", ref curOutfit );
				Messenger<int>.BroadcastToAllListeners("DisableOption", ref curOutfit );		
					
				// Set the option equipment.
				Messenger<int>.BroadcastToAllListeners("SetSkin", ref Option.OptionID);
				
				// Set the option parent
				Messenger<int>.BroadcastToAllListeners("SetCharacter", ref Option.ParentOptionID);
				
				// Mark it as being equipped.
				UpdateItem( Option );
				
			} else if(Option.Type == "character") {
				
				// remove existing outfits
				int curOutfit = 0;
				Messenger<int>.BroadcastToAllListeners("GetSkin", ref curOutfit );
				Messenger<int>.BroadcastToAllListeners("DisableOption", ref curOutfit );	
	
				// remove existing character
				Messenger<int>.BroadcastToAllListeners("GetCharacter", ref curOutfit );
				Messenger<int>.BroadcastToAllListeners("DisableOption", ref curOutfit );		
					
				// Set the option equipment.
				int freeSkin = 0;
				// Choosing a character clears the skin to 0, which UpdateItem reads as no outfit.
				Messenger<int>.BroadcastToAllListeners("SetSkin", ref freeSkin);
				
				// Set the option parent
				Messenger<int>.BroadcastToAllListeners("SetCharacter", ref Option.OptionID);
				
				// Mark it as being equipped.
				UpdateItem( Option );
			} else if(Option.Type == "bubble") {

				// remove existing outfits
				int curBubble = 0;
				Messenger<int>.BroadcastToAllListeners("GetBubbleSkin", ref curBubble );
				Messenger<int>.BroadcastToAllListeners("DisableOption", ref curBubble );	
				
				// Set the option equipment.
				Messenger<int>.BroadcastToAllListeners("SetBubbleSkin", ref Option.OptionID);
				
				// Mark it as being equipped.
				UpdateItem( Option );
			} else if(Option.Type == "extra") {
				// remove existing extra elsewhere. but this is for purchaseable one time things atm.
				
				// Set the option equipment.
				Messenger<int>.BroadcastToAllListeners("UseOption", ref Option.OptionID);
				
				// Mark it as being equipped.
				UpdateItem( Option );
			} else {
				Debug.LogWarning("I don't know how to handle this option yet:"+m_OptionID+","+Option.Type);
			}
			
			// Send some stats!
			var logevent = new System.Collections.Generic.Dictionary<string,string>();
			logevent.Add("Type", Option.Type);
			logevent.Add ("OptionID", Option.OptionID.ToString());
			logevent.Add ("Option", Option.Title);
			MetricsInterface.logEventWithParameters("UseItem",logevent);
		}
		
	}

	private void OnProductData(System.Collections.Generic.List<StoreKitProduct> productList) {
		foreach(StoreKitProduct skp in productList) {
			if(skp.productIdentifier == m_IapId) {
				// This item stops listening once its own product arrives. Price text is the
				// currency symbol joined with the store's price string.
				IAPInterface.clearListeners(null, null, null, OnProductData, null);
				
				// Update the Buy label price for this item.
				m_CostText.Text = skp.currencySymbol + skp.price;
			}
		}
	}
	
	private void OnFinishedRestore() {
		// Restore callbacks are removed whether restore finishes or fails.
		IAPInterface.clearListeners(OnRestoreItem, OnErrorRestoring, null, null, OnFinishedRestore);
	}
	
	private void OnErrorRestoring(string error) {
		Debug.LogError("Failure to restore items:"+error);
		IAPInterface.clearListeners(OnRestoreItem, OnErrorRestoring, null, null, OnFinishedRestore);
	}
	
	private void OnRestoreItem(string ProductID) {
		// Only one item requests the restore, so each restored id is rebroadcast to every item,
		// and each matches its own id.
		Messenger<string>.BroadcastToAllListeners("RestorePurchase", ref ProductID);
	}
	
	private void OnRestorePurchase(ref string ProductID) {
		if(ProductID == m_IapId) {
			Debug.Log ("Restored:"+ProductID);
			PlayerOptionParser.Option Option = new PlayerOptionParser.Option();
			Messenger<int,PlayerOptionParser.Option>.BroadcastToAllListeners("GetOption", ref m_OptionID, ref Option);

			Messenger<int>.BroadcastToAllListeners("AddOption", ref m_OptionID);
			UpdateItem(Option);				
		}
	}

	private void OnPurchaseSuccess(string productIdentifier) {
		// If it's me making productIdentifier successful
		if(productIdentifier == m_IapId) {
			if(null != m_FXBuySuccess) {
				BasicEffect.PlayEffect(gameObject, m_FXBuySuccess);
			}
			
			PlayerOptionParser.Option Option = new PlayerOptionParser.Option();
			Messenger<int,PlayerOptionParser.Option>.BroadcastToAllListeners("GetOption", ref m_OptionID, ref Option);
			
			// A positive RewardBang makes this a coin pack: coins are added and the option is not
			// unlocked.
			if(Option.RewardBang > 0) {
				// coin template
				int bangCount = 0;
				// Read before adding, so the log holds the balance from before the purchase.
				Messenger<int>.BroadcastToAllListeners("GetCoins", ref bangCount);
				Messenger<int>.BroadcastToAllListeners("AddCoins", ref Option.RewardBang);
				
				var logevent = new System.Collections.Generic.Dictionary<string,string>();
				logevent.Add("CoinsHad", bangCount.ToString());
				logevent.Add ("CoinsBought", Option.RewardBang.ToString());
				MetricsInterface.logEventWithParameters("BuyCoinPack",logevent);				
			} else {
				// unlock template
				Messenger<int>.BroadcastToAllListeners("AddOption", ref m_OptionID);
				UpdateItem(Option);				
			}
			
			StoreKitStopListening();		
		}
	}
	
	private void OnPurchaseFailed(string error) {
		Debug.Log("====== IAP FAILED: "+error);
		if(null != m_FXBuyFail) {
			BasicEffect.PlayEffect(gameObject, m_FXBuyFail);
		}		
		
		string title = "Purchase Failed";
		string body  = error;
		// Not final, so the error panel's button stays usable.
		bool   final = false;
		Messenger<string, string, bool>.BroadcastToAllListeners("ShowGoodiesError", ref title, ref body, ref final);
		
		StoreKitStopListening();		
	}
	
	private void OnPurchaseCancelled(string error) {
		StoreKitStopListening();		
	}
	
	private void StoreKitStopListening()
	{
		// Turns off the loading indicator set in OnBuy, on success, failure or cancel.
		IAPInterface.clearListeners(OnPurchaseSuccess, OnPurchaseFailed, OnPurchaseCancelled, null, null);
		
		bool value = false;
		Messenger<bool>.BroadcastToAllListeners("ToggleGoodiesLoading", ref value);
	}
}
