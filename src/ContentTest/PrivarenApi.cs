/*
 * Chooses between the staging and production base addresses, publishes the choice to the shared
 * ApiAddresses.ApiAddress, and saves its enum name as a player preference. Initialize restores the
 * saved choice. UI code refers to the options by list position.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;
using Privaren.Networking;
using BestHTTP;
using BestHTTP.Authentication;
namespace ContentTest
{
	public class PrivarenApi : BackgroundEventHandler
	{
		private static readonly PlayerPref<string> SelectedApiKey = new PlayerPref<string>("SelectedApiKey", string.Empty);
		private ApiType _selectedApiType;

		private readonly Dictionary<ApiType, string> _apiAddresses = new Dictionary<ApiType, string>
		{
			[ApiType.Staging] = "https://stagingapi.musicservice.example",
			[ApiType.Production] = "https://api.musicservice.example"
		};

		public void Initialize(ApiType defaultApiType)
		{
			_selectedApiType = ApiType.Staging;
			// Enum.Parse throws on the empty default string or on an unknown name, so a first run
			// or a stale saved value falls back to defaultApiType.
			try
			{
				// If there's a selected API stored in the player prefs, use that instead of the default value.
				_selectedApiType = (ApiType)System.Enum.Parse(typeof(ApiType), SelectedApiKey.Value);
			}
			catch { _selectedApiType = defaultApiType; }

			UpdateApiAddress(_selectedApiType);
		}

		public void SelectApi(int selectedIndex)
		{
			// Uses the same key order that GetApiOptions and GetCurrentApiIndex enumerate, so a
			// position taken from those lists maps back to the same entry. An out-of-range index
			// throws.
			var apiKey = _apiAddresses.Keys.ToList()[selectedIndex];
			UpdateApiAddress(apiKey);
		}

		public void UpdateApiAddress(ApiType selectedApi)
		{
			_selectedApiType = selectedApi;
			ApiAddresses.ApiAddress = _apiAddresses[selectedApi];

			// Save the selected Api to player prefs for later use
			SelectedApiKey.Value = _selectedApiType.ToString();
		}

		public List<string> GetApiOptions()
		{
			return _apiAddresses.Keys.Select(x => x.ToString()).ToList();
		}

		public int GetCurrentApiIndex()
		{
			List<ApiType> apiKeys = _apiAddresses.Keys.ToList();
			return apiKeys.IndexOf(_selectedApiType);
		}
	}
}
