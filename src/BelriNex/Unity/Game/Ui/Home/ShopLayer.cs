/*
 * Builds the shop screen: a list of categories, and a scrolling grid of pooled item buttons that
 * is refilled for each category with buildings, shields, gem packs or resource refills.
 * ShopLayer.Init stores the purchase callbacks and creates one ShopCategoryButton per configured
 * category. Each category button is wired to a method that refills the shared button cache between
 * LoopBegin and LoopEnd. A ShopButton is reset by ClearDescription before it gets a building,
 * obstacle or shield description or is laid out as a gems or resources lot. Its per-frame Update
 * then recomputes its enabled state, counts and notes from the current city, and a click raises
 * Clicked into the handlers that were passed to Init.
 */
using System;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using Common.Geometry;
using Common.Nexus;
using BelriNex.Model;
using BelriNex.Model.Config;
using BelriNex.Model.Types;
using BelriNex.Model.User;
using BelriNex.Unity.Game.Audio;
using BelriNex.Unity.Game.Common;
using BelriNex.Unity.Game.Components;
using TMPro;
using Unity.Localization;
using Unity.Statistics;
using Unity.Utils;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Utils = Common.Nexus.Utils;

namespace BelriNex.Unity.Game.Ui.Home
{
	/// <summary>
	/// One pooled shop cell; it has a simple title and cost layout and a treasure layout, plus
	/// three image slots of different sizes, and only one slot is visible at a time.
	/// </summary>
	public class ShopButton : MonoBehaviour, UnityEngine.EventSystems.IPointerClickHandler, UnityEngine.EventSystems.IPointerDownHandler, UnityEngine.EventSystems.IPointerUpHandler, IUiCacheable
	{
		public GameObject SimpleTitle;
		public TextMeshProUGUI SimpleTitleText;

		public GameObject TreasureTitle;
		public TextMeshProUGUI GemsTitleText;
		public TextMeshProUGUI ResourcesTitleText;

		public ResourceAmount TreasureCount;
		public ResourceAmount SimpleCost;
		public TextMeshProUGUI GemsCost;

		public TextMeshProUGUI Note;

		public Image Image;
		public Image Image75;
		public Image Image50;

		public Button Button;
		public TextMeshProUGUI BuiltText;
		public TextMeshProUGUI BuildTime;
		public TextMeshProUGUI Cooldown;
		public CountDownTimerScript Available;

		public Image Background;
		public Image BackgroundGradient;
		public Image BackgroundPrice;

		public Button InfoButton;
		public Image ResourceIcon;
		public Image TimeIcon;

		public GameObject TutorialArrow;

		public AudioUiOnClick Sound;



		/// <summary>
		/// Handlers are added with += each time a category is filled; Reinit sets this to null,
		/// which drops the handlers left from the item the button showed before.
		/// </summary>
		public event Action Clicked;
		private bool _enabled = true;
		/// <summary>
		/// The setter also sets Button.interactable and applies the normal or inactive tint to
		/// every image, so a disabled cell greys out as a whole.
		/// </summary>
		public bool Enabled
		{
			get { return _enabled; }
			set
			{
				_enabled = value;

				Button.interactable = value;
				Color color = value ? ClientUtils.ColorNormal : ClientUtils.ColorInactive;
				BackgroundPrice.color = color;
				BackgroundGradient.color = color;
				Background.color = color;
				Image75.color = color;
				Image50.color = color;
				Image.color = color;
				ResourceIcon.color = color;
				TimeIcon.color = color;

				// A disabled button still plays a sound on click, but a different one.
				Sound.Type = value ? AudioSounds.ButtonClick : AudioSounds.DisabledButtonClick;
			}
		}


		public static ShopButton Instantiate(GameObject prefab, Transform parent)
		{
			// ReSharper disable once UseObjectOrCollectionInitializer
			GameObject go = Instantiate(prefab);
			// Passing false to SetParent keeps the prefab's local layout under the grid instead of
			// preserving its world position.
			go.transform.SetParent(parent, false);
			return go.GetComponent<ShopButton>();
		}


		/// <summary>
		/// Update picks its branch by which of these is set: an obstacle or building description,
		/// or shield info; when both are null only the row visibility is refreshed.
		/// </summary>
		private Description _description;
		private KeyValuePair<TimeSpan, ShieldInfo>? _info;

		/// <summary>
		/// Puts the cell back to the simple title and cost layout, with no images, no texts and a
		/// stopped timer; every SetDescription and Set*Button call starts here so a reused button
		/// keeps nothing from its previous item.
		/// </summary>
		public void ClearDescription()
		{
			_description = null;
			_info = null;
			BuiltText.text = string.Empty;
			Note.text = string.Empty;
			BuildTime.text = string.Empty;
			Cooldown.text = string.Empty;
			Available.SetUpdating(false);
			TutorialArrow.SetActive(false);

			Image.enabled = false;
			Image75.enabled = false;
			Image50.enabled = false;

			SimpleTitle.SetActive(true);
			SimpleCost.gameObject.SetActive(true);

			TreasureTitle.SetActive(false);
			GemsCost.gameObject.SetActive(false);
		}

		public void SetDescription(BuildingDescription description)
		{
			ClearDescription();
			Sprite sprite = Share.PrefabLinks.Buildings.GetShopSprite(description.Name);
			// Traps use slot 2 (Image50), the smallest image; every other building uses the
			// full-size slot.
			SetSprite(sprite, description.SpecialType == SpecialBuilding.Trap ? 2 : 0);
			
			_description = description;

			if (_description != null)
			{
				SimpleTitleText.text = description.DisplayName();
				Cost cost = Share.User.City.Buildings.Cost(description, 1, false);
				SimpleCost.Set(cost.Resource, cost.Value);
			}
		}

		/// <summary>
		/// Maps 0, 1 and 2 to the full, 75 and 50 image slots; any other value gives null.
		/// </summary>
		private Image ImageForSize(int size)
		{
			switch (size)
			{
				case 0: return Image;
				case 1: return Image75;
				case 2: return Image50;
				default: return null;
			}
		}

		/// <summary>
		/// Enables only the slot whose index equals size and gives it the sprite; the other slots
		/// are hidden but keep their old sprites. A size outside 0..2 matches no slot and hides all
		/// three, and ImageForSize is never asked for a value that would give null.
		/// </summary>
		public void SetSprite(Sprite sprite, int size)
		{
			for (int i = 0; i < 3; ++i)
			{
				Image image = ImageForSize(i);
				image.enabled = i == size;
				if (i == size)
				{
					image.sprite = sprite;
				}
			}
		}

		public void SetDescription(ObstacleDescription description)
		{
			ClearDescription();
			Sprite sprite = Share.PrefabLinks.Buildings.GetShopSprite(description.Name);
			SetSprite(sprite, 0);
			_description = description;

			if (_description != null)
			{
				// Title shows the name, the id and the width at rotation R0; for example, an
				// obstacle named Rock with id 12 and width 3 gives "Rock[12 3x3]".
				SimpleTitleText.text = string.Format("{0}[{1} {2}x{2}]",
					description.DisplayName(), description.Id, description.Size(Rotation.R0).Width.IntValue);
				// Obstacles are listed with a zero gold cost.
				SimpleCost.Set(ResourceId.Gold, 0);
			}
		}

		/// <summary>
		/// The key is the shield duration and the value holds its gem Price and Cooldown; the title
		/// is localized with the duration string.
		/// </summary>
		public void SetDescription(KeyValuePair<TimeSpan, ShieldInfo>? info)
		{
			ClearDescription();
			_info = info;

			if (info.HasValue)
			{
				SimpleTitleText.text = "Shop.BuyShield".Lang(info.Value.Key.ToUiString());
				SimpleCost.Set(ResourceId.Gems, info.Value.Value.Price);
			}
		}


		/// <summary>
		/// Runs every frame. An obstacle is always enabled. A building is enabled only while built
		/// &lt; available at the current HQ level and the cost of one unit fits storage capacity;
		/// for example, with 2 available and 2 built the cell shows "2/2" and is disabled. A shield
		/// is enabled once its purchase cooldown has recovered.
		/// </summary>
		public void Update()
		{
			BuildingDescription building = _description as BuildingDescription;
			ObstacleDescription obstacle = _description as ObstacleDescription;
			if (obstacle != null)
			{
				Enabled = true;
				BuiltText.text = string.Empty;
				BuildTime.text = string.Empty;
				Note.text = string.Empty;
			}
			else if (building != null)
			{
				Buildings buildings = Share.City.Buildings;
				int available = building.AvailableCount(buildings.HqLevel());
				if (available > 0)
				{
					int built = buildings.CountType(building);
					TimeSpan buildTime = building.Level(1).BuildTime;

					Cost buildingCost = Share.User.City.Buildings.Cost(building, 1, false);
					bool storageCapacity = buildingCost.Value <= Share.City.Buildings.ResourceCapacity(buildingCost.Resource);

					// Disabled by either limit; the capacity case also gets its own note below.
					Enabled = built < available && storageCapacity;
					BuiltText.text = string.Format("{0}/{1}", built, available);
					// A zero build time shows the localized "No" text instead of a duration.
					BuildTime.text = buildTime > TimeSpan.Zero ? buildTime.ToUiString() : "No".Lang();

					if (!storageCapacity)
					{
						Note.text = "Shop.LowStorageCapacity".Lang();
					}
				}
				else
				{
					// When nothing can be built yet, the note names the required HQ level, but
					// only if that level is above 0.
					int level = building.MinHqLevel();
					if (level > 0)
					{
						Note.text = "Shop.RequiresHQ".Lang(level);
					}
					Enabled = false;
				}
			}
			else if (_info.HasValue)
			{
				if (CityActions.ShieldPurchaseRecovered(Share.User, _info.Value.Key))
				{
					Enabled = true;
					Cooldown.text = _info.Value.Value.Cooldown.ToUiString();
				}
				else
				{
					Note.text = "Shop.ShieldCharging".Lang();
					Enabled = false;
					// Checking Updating keeps the countdown target from being reset on every
					// frame.
					if (!Available.Updating)
					{
						bool zero;
						int last = CityActions.LastShieldPurchaseIndex(Share.User, _info.Value.Key, out zero);
						// The countdown ends at the time of the matching last shield purchase plus
						// that shield's cooldown.
						Available.Set(Share.User.LastShieldPurchase[last].Value.Add(_info.Value.Value.Cooldown));
					}
				}
			}

			// Each info text sits inside a container row, so the row (its parent) is hidden
			// whenever its text is empty.
			BuiltText.transform.parent.gameObject.SetActive(!string.IsNullOrEmpty(BuiltText.text));
			Note.gameObject.SetActive(!string.IsNullOrEmpty(Note.text));
			BuildTime.transform.parent.gameObject.SetActive(!string.IsNullOrEmpty(BuildTime.text));
			Cooldown.transform.parent.gameObject.SetActive(!string.IsNullOrEmpty(Cooldown.text));
			Available.transform.parent.gameObject.SetActive(Available.Updating);
		}

		/// <summary>
		/// Re-shows the cell and removes all click handlers before it is reused.
		/// </summary>
		public void Reinit()
		{
			gameObject.SetActive(true);
			Clicked = null;
		}

		public void OnClick()
		{
			// Raises Clicked only if the cell is active, has subscribers and is Enabled, so a
			// click on a greyed cell does nothing beyond its sound.
			if (gameObject.activeSelf && Clicked != null && Enabled)
			{
				Clicked();
			}
		}

		public void ShowInfoButton(bool value)
		{
			InfoButton.gameObject.SetActive(value);
		}

		public void Hide()
		{
			gameObject.SetActive(false);
		}

		/// <summary>
		/// Treasure layout for a gem pack: the gems title and a plain-text price string replace the
		/// resource cost.
		/// </summary>
		public void SetGemsButton(string title, string cost)
		{
			ClearDescription();
			SimpleTitle.SetActive(false);

			GemsTitleText.text = title;
			GemsTitleText.gameObject.SetActive(true);
			ResourcesTitleText.gameObject.SetActive(false);

			TreasureTitle.SetActive(true);
			SimpleCost.gameObject.SetActive(false);

			GemsCost.text = cost;
			GemsCost.gameObject.SetActive(true);
		}

		/// <summary>
		/// Treasure layout for a resource lot; SimpleCost stays visible from ClearDescription and
		/// the caller fills it with the gem price.
		/// </summary>
		public void SetResourcesButton(string title)
		{
			ClearDescription();
			SimpleTitle.SetActive(false);

			GemsTitleText.gameObject.SetActive(false);
			ResourcesTitleText.text = title;
			ResourcesTitleText.gameObject.SetActive(true);

			TreasureTitle.SetActive(true);
		}

		public void OnPointerDown(UnityEngine.EventSystems.PointerEventData eventData)
		{}

		public void OnPointerUp(UnityEngine.EventSystems.PointerEventData eventData)
		{}

		public void OnPointerClick(UnityEngine.EventSystems.PointerEventData eventData)
		{}
	}

	/// <summary>
	/// Category tile on the shop's first page, showing a badge with how many buildings in the
	/// category can still be built.
	/// </summary>
	public class ShopCategoryButton : MonoBehaviour
	{
		public Button Button;
		public Image Image;
		public TextMeshProUGUI ButtonText;
		public TextMeshProUGUI CategoryAvailableItemsText;

		public event UnityAction Click;


		public string CategoryName { get; private set; }

		public static ShopCategoryButton Instantiate(string name, GameObject prefab, Transform parent)
		{
			// Builds the localization key by capitalizing the first letter, so "army" gives
			// "Shop.Army"; name must not be empty because name[0] is read.
			string @static =  "Shop" + "." + name[0].ToString().ToUpper() + name.Substring(1);
			// ReSharper disable once UseObjectOrCollectionInitializer
			ShopCategoryButton go = Instantiate(prefab).GetComponent<ShopCategoryButton>();
			go.gameObject.SetActive(true);

			go.CategoryName = name;
			// name must be one of the keys of Category2Sprite, and a PrefabLinks must exist, or
			// this lookup fails.
			go.Image.sprite = Category2Sprite[name];
			go.ButtonText.text = @static.Lang();
			go.name = @static;

			go.transform.SetParent(parent, false);
			return go;
		}

		private static Dictionary<string, Sprite> _category2Sprite;
		/// <summary>
		/// Built lazily on first use from the first PrefabLinks found in the scene and then kept in
		/// a static field; if none is found it returns null and tries again on the next call.
		/// "editor" reuses the treasure sprite.
		/// </summary>
		public static Dictionary<string, Sprite> Category2Sprite
		{
			get
			{
				if (_category2Sprite == null)
				{
					PrefabLinks prefabs = FindObjectOfType<PrefabLinks>();
					if (prefabs != null)
					{
						_category2Sprite = new Dictionary<string, Sprite>
						{
							{"army", prefabs.ShopCategoryArmy},
							{"decorations", prefabs.ShopCategoryDecoration},
							{"defence", prefabs.ShopCategoryDefence},
							{"resources", prefabs.ShopCategoryResources},
							{"shield", prefabs.ShopCategoryShield},
							{"treasure", prefabs.ShopCategoryTreasure},
							{"editor", prefabs.ShopCategoryTreasure}
						};
					}
				}
				return _category2Sprite;
			}
		}

		public void OnClick()
		{
			if (Click != null)
			{
				Click();
			}
		}

		public void Start()
		{
			// Fills the badge as soon as the tile starts.
			Update();
		}

		/// <summary>
		/// Counts the category's buildings, skipping builders, whose built count is below the count
		/// available at the current HQ level. For example, builder, 1/2 and 3/3 gives 1. The badge
		/// row is hidden when the count is 0.
		/// </summary>
		public void Update()
		{
			Config config = Share.ConfigCity;
			Buildings buildings = Share.City.Buildings;
			int count = 0;
			if (config.Shop.Categories.ContainsKey(CategoryName))
			{
				foreach (int id in config.Shop.Categories[CategoryName])
				{
					BuildingDescription building = config.Building[id];
					if (building.SpecialType == SpecialBuilding.Builder)
					{
						continue;
					}

					int available = building.AvailableCount(buildings.HqLevel());
					int built = buildings.CountType(building);
					if (built < available)
					{
						++count;
					}
				}
			}

			CategoryAvailableItemsText.text = count.ToString();
			CategoryAvailableItemsText.transform.parent.gameObject.SetActive(count > 0);

		}

	}

	/// <summary>
	/// Shop window that switches between the category list and one shared grid of pooled
	/// ShopButtons.
	/// </summary>
	public class ShopLayer : UiLayerWithFrame
	{
		public RectTransform Categories;
		public ScrollRect CategoryContent;
		public GameObject ShopCategoryButtonPrefab;
		public GameObject ShopButtonPrefab;
		public GameObject Discounts;

		public ResourceLayoutController GoldController;
		public ResourceLayoutController SteamController;
		public ResourceLayoutController GemsController;

		/// <summary>
		/// Indexed in step with the goods, the treasure config and the shield config, so each array
		/// must be at least as long as the list it is used with.
		/// </summary>
		public Sprite[] ResourcesSprites;
		public Sprite[] GemsSprites;
		public Sprite[] ShieldSprites;

	    private PlainUiCache<ShopButton> _buttons;
		private UnityAction<int, ResourceId> _treasureBuy;
		private UnityAction<string> _gemsBuy;
		private UnityAction<TimeSpan> _shieldBuy;
		private UnityAction<ICityObjectDescription> _buildingBuy;

		private Action _onClose;
		private Action _onTreasureOpened;

		/// <summary>
		/// Image slot per treasure config index and per goods index; TreasureCategory reads
		/// _gemsSizes[i] for every good, so there can be at most five goods.
		/// </summary>
		private readonly int[] _resourcesSizes = {2, 1, 0, 2, 1, 0};
		private readonly int[] _gemsSizes = {0, 1, 1, 0, 0};
		/// <summary>
		/// Resources whose storage has already been filled by an earlier lot in the current
		/// treasure pass; later lots for them are left out.
		/// </summary>
		private readonly List<ResourceId> _skipReses = new List<ResourceId>();

		protected override bool HaveCloseAnimation
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// Must run before any category is shown, since it sets _goods, _lines and the button
		/// cache.
		/// </summary>
		public void Init(Action onCloseClick,
			Action onTreasureOpened,
			UnityAction<int, ResourceId> onTreasureBuy,
			UnityAction<string> onGemsBuy,
			UnityAction<TimeSpan> onShieldBuy,
			UnityAction<ICityObjectDescription> onBuildingBuy,
			RealGood[] goods)
		{
			_onClose = onCloseClick;
			_onTreasureOpened = onTreasureOpened;
			_treasureBuy = onTreasureBuy;
			_gemsBuy = onGemsBuy;
			_shieldBuy = onShieldBuy;
			_buildingBuy = onBuildingBuy;
			_goods = goods;

			Header.SetClose(Close);
			Discounts.SetActive(Share.ConfigCity.Shop.Discount == 1);

			foreach (string category in Share.ConfigCity.Shop.GetShopCategories())
			{
				ShopCategoryButton button = ShopCategoryButton.Instantiate(category, ShopCategoryButtonPrefab, Categories);
				switch (category)
				{
					case "treasure":
						button.Click += () => TreasureCategory(ResourceId.Gems);
						break;
					case "shield":
						button.Click += ShieldCategory;
						break;
					default:
						string cat = category;
						button.Click += () => BuildingCategory(cat);
						break;
				}
			}


			RectTransform content = CategoryContent.RectTransform();
			float width = content.GetWidth();
			float height = content.GetHeight();
			FlexGridLayoutUnity layout = CategoryContent.content.GetComponent<FlexGridLayoutUnity>();
			// Wide viewports use one row of cells, others two; for example, 2000x800 is a ratio of
			// 2.5 and gives one row. _lines is reused when the tutorial reorders items.
			if (width/height > 2)
			{
				layout.Lines = _lines = 1;
				layout.Ratio = 0.62f;
				layout.padding.top = layout.padding.bottom = 25;				
			}
			else
			{
				layout.Lines = _lines = 2;
				layout.Ratio = 0.93f;
				layout.padding.top = layout.padding.bottom = 0;				
			}
			// The cache creates new buttons under the grid content on demand.
			_buttons = new PlainUiCache<ShopButton>(index => ShopButton.Instantiate(ShopButtonPrefab, CategoryContent.content));
		}

		private int _tutorialDesc;

		/// <summary>
		/// In the tutorial, logs a close event for the building being taught, if there is one, and
		/// then calls the close callback.
		/// </summary>
		private void Close()
		{
			if (QuestsUtils.InTutorial())
			{
				if (_tutorialDesc != 0)
				{
					Share.Statistic.SendRepeatingEvent(string.Format("tutorial_shop_{0}_close", Share.ConfigCity.Building[_tutorialDesc].Name));
				}
			}
			_onClose();
		}

		public void Start()
		{
			CategoryContent.horizontalNormalizedPosition = 0;
		}

		#region Animations

		protected override void PlaySound(bool active)
		{
		}

		#endregion

		/// <summary>
		/// Clears the sprites of all three image slots on every child of the grid content; each
		/// child must carry a ShopButton.
		/// </summary>
		public void ClearCategoryImages()
		{
			RectTransform cat = CategoryContent.content;
			for (int i = 0; i < cat.childCount; ++i)
			{
				ShopButton button = cat.GetChild(i).GetComponent<ShopButton>();
				button.Image.sprite = null;
				button.Image75.sprite = null;
				button.Image50.sprite = null;
			}
		}

		/// <summary>
		/// Back to the category list; the header loses its back button.
		/// </summary>
		public void ShowCategories()
		{
			Categories.gameObject.SetActive(true);
			CategoryContent.gameObject.SetActive(false);
			Header.SetBack(null);
			Header.SetText("Shop".Lang());
		}

		public void ShowShieldCategory()
		{
			ShieldCategory();
		}

		public void ShowResourcesCategory()
		{
			BuildingCategory("resources");
		}

		public void ShowArmyCategory()
		{
			BuildingCategory("army");
		}

		/// <summary>
		/// Opens the category containing descId with that building highlighted; the back button is
		/// removed afterwards because ShowCategoryContent had just set it.
		/// </summary>
		public void ShowTutorial(int descId)
		{
			BuildingCategory(Share.ConfigCity.Shop.FindCategory(descId), descId);
			Header.SetBack(null);
		}

		public void SetContentScrollPosition(float value)
		{
			CategoryContent.horizontalNormalizedPosition = value;
		}

		/// <summary>
		/// Shows the grid, and the back button returns to the category list.
		/// </summary>
		private void ShowCategoryContent(string headerText)
		{
			Categories.gameObject.SetActive(false);
			CategoryContent.gameObject.SetActive(true);
			Header.SetBack(ShowCategories);
			Header.SetText(headerText);
		}

		private RealGood[] _goods;
		private int _lines;

		/// <summary>
		/// Lists the gem packs from _goods first, then one refill lot per treasure config entry,
		/// leaving out resources that are already at capacity; it then scrolls toward the lot for
		/// scrollTo.
		/// </summary>
		public void TreasureCategory(ResourceId scrollTo)
		{
			_skipReses.Clear();
			PlainUiCache<ShopButton> cache = _buttons;

			cache.LoopBegin();
			City city = Share.User.City;
			int scrollToIndex = 0;

			for (int i = 0; i < _goods.Length; ++i)
			{
				ShopButton button = cache.LoopGet();
				RealGood buyGemsData = _goods[i];

				button.TreasureCount.Set(ResourceId.Gems, buyGemsData.Amount);
				button.SetGemsButton(string.Format("BuyGems.Lot{0}", i + 1).Lang(), GetPriceWithCurrency(buyGemsData));
				button.Clicked += () => _gemsBuy(buyGemsData.Id);
				button.SetSprite(GemsSprites[i], _gemsSizes[i]);
				button.ShowInfoButton(false);
				button.Enabled = true;
			}

			for (int i = 0; i < Share.ConfigCity.Shop.Treasure.Length; ++i)
			{
				TreasureInfo config = Share.ConfigCity.Shop.Treasure[i];
				ResourceId resource = config.Resource;

				// Saves the grid index this lot would take, before any skip; if several lots
				// match, the last one wins.
				if (scrollTo == resource)
				{
					scrollToIndex = cache.Count;
				}

				if (_skipReses.Contains(resource) ||
				    city.Resources.Value[resource] == city.Buildings.ResourceCapacity(resource))
				{
					continue;
				}

				ShopButton button = cache.LoopGet();

				// Integer share of capacity, capped at the free space. For example, capacity
				// 10000, 50 percent and 7000 stored gives 5000; 7000 + 5000 exceeds 10000 by 2000,
				// so count becomes 3000 and the resource is marked full.
				int count = city.Buildings.ResourceCapacity(resource)*config.Percent/100;
				if (city.Resources.Value[resource] + count > city.Buildings.ResourceCapacity(resource))
				{
					count -= city.Resources.Value[resource] + count - city.Buildings.ResourceCapacity(resource);
					_skipReses.Add(config.Resource);
				}
				button.TreasureCount.Set(resource, count);
				button.SetResourcesButton("Shop.FillStorage.Title".Lang(config.Percent));
				// The price is looked up for the amount after the cap, not the nominal percentage.
				int cost = city.Config.Shop.ResourcePrice(count, resource);
				button.SimpleCost.Set(ResourceId.Gems, cost);
				button.SetSprite(ResourcesSprites[i], _resourcesSizes[i]);
				button.Clicked += () => _treasureBuy(count, resource);
				button.ShowInfoButton(false);
				button.Enabled = true;
			}

			cache.LoopEnd();

			ShowCategoryContent("Shop.Treasure".Lang());

			// Steam scrolls to the very end of the grid.
			if (scrollTo == ResourceId.Steam)
			{
				scrollToIndex = cache.Count;
			}

			// Normalized scroll position as the index divided by the number of cells; for example,
			// index 5 of 10 gives 0.5.
			float pos = (float)scrollToIndex / cache.Count;
			CategoryContent.horizontalNormalizedPosition = pos;
			StartCoroutine(Scroller(pos));

			if (_onTreasureOpened != null)
			{
				_onTreasureOpened();
			}
		}


		/// <summary>
		/// Applies the position again one frame later, after the grid has had a frame to lay out
		/// the new cells.
		/// </summary>
		private IEnumerator Scroller(float pos)
		{
			yield return null;
			CategoryContent.horizontalNormalizedPosition = pos;
		}

		/// <summary>
		/// One cell per configured shield, in config order, with its sprite taken from
		/// ShieldSprites by index.
		/// </summary>
		private void ShieldCategory()
		{
			PlainUiCache<ShopButton> cache = _buttons;

			cache.LoopBegin();
			KeyValuePair<TimeSpan, ShieldInfo>[] shields = Share.ConfigCity.Shop.Shield.ToArray();
			for (int i = 0; i < shields.Length; ++i)
			{
				KeyValuePair<TimeSpan, ShieldInfo> info = shields[i];
				ShopButton button = cache.LoopGet();

				button.SetDescription(info);
				button.SetSprite(ShieldSprites[i], 0);
				button.ShowInfoButton(false);
				button.Enabled = true;

				var shield = info.Key;
				button.Clicked += () => _shieldBuy(shield);
			}

			cache.LoopEnd();

			ShowCategoryContent("Shop.Shield".Lang());
		}

		/// <summary>
		/// tutorialDesc must be in the category and the category must have more than _lines items.
		/// The config array is reordered in place so that the tutorial item sits at index _lines
		/// (for example, index 2 on a two-row grid), and it is swapped back at the end.
		/// </summary>
		public void BuildingCategory(string category, int tutorialDesc = 0)
		{
			_tutorialDesc = tutorialDesc;
			PlainUiCache<ShopButton> cache = _buttons;

			cache.LoopBegin();
			int[] items = Share.ConfigCity.Shop.Categories[category];
			int tutIndex = 0;
			if (tutorialDesc != 0)
			{
				tutIndex = Array.IndexOf(items, tutorialDesc);
				Utils.Swap(ref items[_lines], ref items[tutIndex]);
			}
			
			for (int i = 0, count = items.Length; i < count; ++i)
			{
				int id = items[i];
				BuildingDescription description = Share.ConfigCity.Building[id];
				bool tut = description.Id == tutorialDesc;

				ShopButton button = cache.LoopGet();
				button.SetDescription(description);
				button.TutorialArrow.SetActive(tut);
				// Info buttons appear only outside the tutorial; old listeners are removed first
				// because pooled buttons keep them.
				button.ShowInfoButton(tutorialDesc == 0);
				button.InfoButton.onClick.RemoveAllListeners();
				// In the tutorial, every item except the target gets no handlers, so clicking it
				// does nothing.
				if (tutorialDesc != 0 && !tut)
				{
					continue;
				}
				button.InfoButton.onClick.AddListener(() => Share.PrimaryScenes.ShowBuildingInfo(BuildingFactoryUtils.CreateBuilding(description)));

				button.Clicked += delegate
				{
					if (QuestsUtils.InTutorial())
					{
						Share.Statistic.SendRepeatingEvent(string.Format("tutorial_shop_{0}_buy", description.Name));
					}
					_buildingBuy(description);
				};
			}

			if (QuestsUtils.InTutorial() && tutorialDesc != 0)
			{
				Share.Statistic.SendRepeatingEvent(string.Format("tutorial_shop_{0}_open", Share.ConfigCity.Building[tutorialDesc].Name));
			}

			// In the editor, every obstacle is added after the buildings of the category.
			if (Share.IsEditor)
			{
				foreach (ObstacleDescription obstacle in Share.ConfigCity.Obstacle.Descriptions)
				{
					ShopButton button = cache.LoopGet();
					button.SetDescription(obstacle);
					button.ShowInfoButton(false);
					var oo = obstacle;
					button.Clicked += () => _buildingBuy(oo);
				}
			}

			cache.LoopEnd();

			ShowCategoryContent(("Shop." + char.ToUpper(category[0]) + category.Substring(1)).Lang());
			CategoryContent.horizontalNormalizedPosition = 0f;
			if (tutorialDesc != 0)
			{
				Utils.Swap(ref items[_lines], ref items[tutIndex]);
			}
		}

		/// <summary>
		/// Gets the localized price from the social billing helper when a social network is
		/// present, otherwise from Billing, and falls back to the raw numeric price when that comes
		/// back empty.
		/// </summary>
		private string GetPriceWithCurrency(RealGood price)
		{
			string cost;
			if (Share.Socnet != null)
			{
				cost = BillingSocialHelper.GetCost(price);
			}
			else
			{
				cost = Billing.GetCost(price);
			}

			if (string.IsNullOrEmpty(cost))
			{
				cost = price.Price.ToString();
			}

			return CorrectPrice(cost);
		}

        private static string CorrectPrice(string price)
	    {
	        return price;
	    }

	    /// <summary>
	    /// Removes the header's back button.
	    /// </summary>
	    public void HideBack()
		{
			Header.SetBack(null);
		}
	}
}
