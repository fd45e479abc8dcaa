/*
 * Promotes an external toy shop on the external tab: Setup loads a promo image and wires the visit
 * button, Show and Hide toggle that button, and pressing it passes through a parental gate before
 * opening a link built from the moshling's code, type and colour map. Each step raises a funnel
 * analytic event.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class ExternalShopUpsellView : MonoBehaviour
{
	[SerializeField] private Button		_visitShopButton;
	[SerializeField] private ExternalImageLoader _externalImageLoader;
	[SerializeField] private GameObject _spinner;

	private string _externalShopName;
	private CustomMoshlingInfo _moshlingInfo;
	private string _externalShopLink = UrlValues.TOYS_WEBSITE;

	public void Setup( GameModel gameModel, CustomMoshlingInfo moshlingInfo )
	{
		Debug.Log( "[ExternalShopUpsellView] Setup" );

		_externalShopName = gameModel.ExternalImagesName["toys-promo"];

		_moshlingInfo = moshlingInfo;

		_externalImageLoader.LoadImage( _externalShopName, this );
		_visitShopButton.onClick.AddListener( OnVisitShopPressed );
	}

	public void Hide()
	{
		_visitShopButton.gameObject.SetActive( false );
	}

	public void Show()
	{
		_visitShopButton.gameObject.SetActive( true );
		TriggerFunnelAnalytic( "upsell-viewed" );
		FacebookController.TriggerFacebookEvent_ViewedContent( "upsell", _externalShopName );
	}

	private void OnVisitShopPressed()
	{
        TriggerFunnelAnalytic( "parental-gate-viewed" );
        Singleton<EventManager>.Instance.TriggerEvent( new ParentalGateEvent( delegate
        {
			TriggerFunnelAnalytic( "site-visited" );
			// Fills the link's placeholders 0, 1 and 2 with code, customType minus 1 and
			// colourMapID.
			Application.OpenURL( string.Format( _externalShopLink, _moshlingInfo.code, _moshlingInfo.customType - 1, _moshlingInfo.colourMapID ) );
		}, delegate{ return; } ) );
	}

	void TriggerFunnelAnalytic( string stepName )
	{
		Singleton<EventManager>.Instance.TriggerEvent( new FacebookAnalyticEvent( AnalyticNames.outside_services, new Dictionary<string, object>() 
			{ 
				{ "step-name", stepName }
			} ) );
	}

	private void OnDestroy() 
	{
		_externalImageLoader.ClearTexture ();
	}
}
