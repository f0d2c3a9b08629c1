/*
 * Maps game content identifiers such as NPC names, spell ids, shop item names and league numbers
 * to image paths from a SpriteLinks asset, and passes those paths to an ImageManager that fills UI
 * Images, RawImages, SpriteRenderers and material textures. The constructor copies the link arrays
 * into lookup dictionaries once, and every later load reads from them. Single images go straight
 * to the manager, and grouped images are added to a SyncImageLoader and started with one Commit
 * call. Tutorial and league images can also be preloaded through the manager's StorageLoader.
 * Unload methods hand containers back to the manager, which checks CanUnload before releasing
 * anything.
 */
using System;
using System.Collections.Generic;
using BelriNex.Model.Config;
using BelriNex.Model.Types;
using Unity.ImageLoader;
using Unity.Utils;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;

namespace BelriNex.Unity.Game
{
	public class ImageManagerWrapper
	{
		/// <summary>
		/// Owns every load and unload; it is built in the constructor with CanUnload as its unload
		/// check.
		/// </summary>
		private readonly ImageManager _manager;
		private readonly SpriteLinks _links;
		/// <summary>
		/// Keys are trimmed NameIds, so a lookup only matches if the caller's key is trimmed as
		/// well.
		/// </summary>
		private readonly Dictionary<string, string> _npcPaths = new Dictionary<string, string>();
		private readonly Dictionary<int, string> _spellPaths = new Dictionary<int, string>();
		private readonly Dictionary<string, string> _shopItemPaths = new Dictionary<string, string>();
		private readonly Dictionary<string, string> _shopCategoriePaths = new Dictionary<string, string>();
		private readonly Dictionary<string, string> _questButtonsPaths = new Dictionary<string, string>();
		/// <summary>
		/// One dictionary per LeagueIcons entry; LeagueIconVersion picks which one a lookup uses.
		/// </summary>
		private readonly Dictionary<int, string>[] _leagueIconPaths;
		/// <summary>
		/// Default delay for the public unload methods; the manager decides what the value means.
		/// </summary>
		private const float DefaultUnloadDelay = 1f;

		/// <summary>
		/// The dictionaries are filled here and never changed afterwards. Every link array,
		/// including every LeagueIcons entry's LeagueIconPaths, must be non-null, because InitPaths
		/// loops over it directly.
		/// </summary>
		public ImageManagerWrapper(SpriteLinks links, MonoBehaviour coroutiner)
		{
			_links = links;

			// The manager is created before the dictionaries are filled, but it only receives the
			// coroutine host and the CanUnload predicate.
			_manager = new ImageManager(coroutiner, CanUnload);

			InitPaths(_links.NpcPaths, _npcPaths);
			InitPaths(_links.ShopItemPaths, _shopItemPaths);
			InitPaths(_links.ShopCategoriePaths, _shopCategoriePaths);
			InitPaths(_links.QuestButtonsPaths, _questButtonsPaths);
			InitPaths(_links.SpellPaths, _spellPaths);

			// Example: if LeagueIcons has two entries, index 0 holds the default icons and index 1
			// the mobile small-screen icons chosen by LeagueIconVersion.
			_leagueIconPaths = new Dictionary<int, string>[_links.LeagueIcons.Length];
			for (int i = 0; i < _links.LeagueIcons.Length; i++)
			{
				_leagueIconPaths[i] = new Dictionary<int, string>();
				InitPaths(_links.LeagueIcons[i].LeagueIconPaths, _leagueIconPaths[i]);
			}
		}

		/// <summary>
		/// Blocks unloading of every image while a tutorial is running, and blocks the three named
		/// tutorial images at all times, so they stay in memory between lessons.
		/// </summary>
		private static bool CanUnload(string imageName)
		{
			return !QuestsUtils.InTutorial() &&
			       !(imageName == "Tutor_Arrow" || imageName == "Tutor_Hand_0" || imageName == "Tutor_Area_2");
		}

		/// <summary>
		/// Entries with a null or empty NameId are skipped. Keys and paths are trimmed, a duplicate
		/// NameId overwrites the earlier path, and Path must not be null because Trim is called on
		/// it.
		/// </summary>
		private static void InitPaths(PathItem[] raw, Dictionary<string, string> dic)
		{
			foreach (PathItem raw1 in raw)
			{
				if (!string.IsNullOrEmpty(raw1.NameId))
					dic[raw1.NameId.Trim()] = raw1.Path.Trim();
			}
		}

		/// <summary>
		/// No id filter here: every entry is stored, and a repeated Id keeps the last path.
		/// </summary>
		private static void InitPaths(IndexedPathItem[] raw, Dictionary<int, string> dic)
		{
			foreach (IndexedPathItem raw1 in raw)
			{
				dic[raw1.Id] = raw1.Path.Trim();
			}
		}

		/// <summary>
		/// Returns null for an unknown NPC. The key is not trimmed, unlike the keys used in
		/// LoadNpcSprite.
		/// </summary>
		public string NpcPath(string npc)
		{
			string path;
			return !_npcPaths.TryGetValue(npc, out path) ? null : path;
		}

		public SyncImageLoader SyncLoader()
		{
			return _manager.GetSyncLoader();
		}

		public bool ShopSpriteExists(string nameId)
		{
			return _shopItemPaths.ContainsKey(nameId);
		}

		/// <summary>
		/// Returns true only if the trimmed id has a path, and the load is then started with a
		/// callback that runs onLoad first and then places sprite borders. A null or unknown id
		/// returns false, logs a warning unless silent, and still calls onLoad at once, so a caller
		/// waiting on it does not hang.
		/// </summary>
		private bool LoadImageForContainer(Image image, string id, Dictionary<string, string> id2Path, string type, Action onLoad = null, bool placeBorders = false, bool silent = false, bool useFirstCallback = true)
		{
			string path;
			if (id != null && id2Path.TryGetValue(id.Trim(), out path))
			{
				_manager.LoadImageForContainer(path, image, () =>
				{
					if (onLoad != null)
						onLoad();
					// Unity's overloaded null check also catches an Image destroyed before the
					// load finished.
					if (placeBorders && image != null)
						image.PlaceSpriteBorders();
				}, true, useFirstCallback);
				return true;
			}

			if (!silent)
				Debug.LogWarningFormat("Sprite for {0} {1} was not found", type, id);

			if (onLoad != null)
				onLoad();
			return false;
		}

		/// <summary>
		/// The int-keyed version always places borders and takes no callback; a miss only logs a
		/// warning.
		/// </summary>
		private void LoadImageForContainer(Image image, int id, Dictionary<int, string> id2Path, string type)
		{
			string path;
			if (id2Path.TryGetValue(id, out path))
			{
				_manager.LoadImageForContainer(path, image, placeBorders: true);
			}
			else
				Debug.LogWarningFormat("Sprite for {0} {1} was not found", type, id);
		}

		/// <summary>
		/// Only ids in the range [0, paths.Length) load. Anything else calls onLoad before logging,
		/// so waiting callers still proceed.
		/// </summary>
		private void LoadImageForContainer(Image image, int id, string[] paths, string type, Action onLoad = null)
		{
			if (id >= 0 && id < paths.Length)
				_manager.LoadImageForContainer(paths[id], image, onLoad, true);
			else
			{
				if (onLoad != null)
					onLoad();
				Debug.LogWarningFormat("Wrong id for {0}: {1}", type, id);
			}
		}

		public void LoadLoadingSprite(RawImage backgroundImage)
		{
			_manager.LoadImageForContainer(_links.LoadingTexturePath, backgroundImage, placeBorders: true);
		}

		public void LoadLoadingSprites(Image logoImage, RawImage backgroundImage)
		{
			_manager.LoadImageForContainer(_links.LogoSpritePath, logoImage, placeBorders: true);
			_manager.LoadImageForContainer(_links.LoadingTexturePath, backgroundImage, placeBorders: true);
		}

		public void LoadTutorialSprite(TutorialSprite type, Image image)
		{
			_manager.LoadImageForContainer(SpritePath(type), image);
		}

		public void LoadTutorialSprite(TutorialSprite type, Image image, Action onLoad)
		{
			_manager.LoadImageForContainer(SpritePath(type), image, onLoad, true);
		}

		public void LoadTutorialSprite(TutorialSprite type, SpriteRenderer renderer)
		{
			_manager.LoadImageForContainer(SpritePath(type), renderer);
		}

		public void LoadTutorialSprite(TutorialSprite type, SpriteRenderer renderer, Action onLoad)
		{
			_manager.LoadImageForContainer(SpritePath(type), renderer, onLoad, true);
		}

		public void LoadBattleStarSprite(Image image)
		{
			_manager.LoadImageForContainer(_links.BattleStar, image, placeBorders: true);
		}

		public void LoadPrevNextButtonSprite(Image image)
		{
			_manager.LoadImageForContainer(_links.PrevNextButton, image, placeBorders: true);
		}

		public void LoadBaseAttackedSprite(Image image, Action onLoad)
		{
			_manager.LoadImageForContainer(_links.BaseAttackedPath, image, onLoad, true);
		}

		public void AddNpcSpriteToLoader(SyncImageLoader loader, Image image, string npc)
		{
			string path;
			if (npc != null && _npcPaths.TryGetValue(npc.Trim(), out path))
			{
				loader.Add(path, image, placeBorders: true);
			}
		}

		/// <summary>
		/// Trims the NPC name and passes useFirstCallback as false, unlike the other string-keyed
		/// loads.
		/// </summary>
		public void LoadNpcSprite(string npc, Image image, Action onLoad = null)
		{
			// не меняет размеры картинки - PlaceSpriteBorders не нужен
			LoadImageForContainer(image, npc, _npcPaths, "NPC", onLoad, useFirstCallback: false);
		}

		/// <summary>
		/// Both halves must exist under the keys npc + "_1" and npc + "_2". If either is missing,
		/// nothing loads, a warning is logged, and onLoad is not called.
		/// </summary>
		public void LoadNpcSprite(string npc, Image image1, Image image2, Action onLoad = null)
		{
			// не меняет размеры картинки - PlaceSpriteBorders не нужен
			string path1;
			string path2;
			if (_npcPaths.TryGetValue(npc + "_1", out path1) && _npcPaths.TryGetValue(npc + "_2", out path2))
			{
				_manager.GetSyncLoader()
					.Add(path1, image1)
					.Add(path2, image2)
					.Commit(onLoad);
			}
			else
				Debug.LogWarningFormat("One of sprites for npc {0} was not found", npc);
		}

		public void LoadEnemiesBgSprite(Image image)
		{
			_manager.LoadImageForContainer(_links.EnemiesBgPath, image, placeBorders: true);
		}

		public void LoadQuestButtonSprite(string id, Image image, Action onLoad = null)
		{
			LoadImageForContainer(image, id, _questButtonsPaths, "QuestButton", onLoad);
		}

		/// <summary>
		/// Every non-Unit weapon type takes the spell path; Unit only logs an error naming the
		/// image's object.
		/// </summary>
		public void LoadWeaponSprite(WeaponType type, int id, int lvl, Image image)
		{
			if (type == WeaponType.Unit)
			{
				Debug.LogErrorFormat("Trying to load unit sprite, unit {0}, lvl {1}, image {2}", id, lvl, image == null ? "null" : image.gameObject.FullName());
			}
			else
			{
				LoadSpellSprite(id, lvl, image);
			}
		}

		/// <summary>
		/// lvl is not used; the sprite is looked up by spellId alone.
		/// </summary>
		public void LoadSpellSprite(int spellId, int lvl, Image image)
		{
			LoadImageForContainer(image, spellId, _spellPaths, "spell");
		}

		public void LoadSpecialOfferIcon(int id, Image img, Action onLoad)
		{
			LoadImageForContainer(img, id, _links.SpecialOfferIconPaths, "special offer", onLoad);
		}

		public void LoadSpecialOfferProfitBgSprite(Image image)
		{
			_manager.LoadImageForContainer(_links.SpecialOfferProfitBg, image, placeBorders: true);
		}

		public void LoadSpecialOfferStripeSprite(Image image)
		{
			_manager.LoadImageForContainer(_links.SpecialOfferStripe, image, placeBorders: true);
		}

		public void LoadRibbonSprites(Image[] images)
		{
			SyncImageLoader loader = _manager.GetSyncLoader();
			for (var i = 0; i < images.Length; i++)
				loader.Add(_links.SpecialOfferPurpleRibbon, images[i], placeBorders: true);
			loader.Commit();
		}

		public void LoadSpecialOfferBuilderAndGemsSprite(Image image)
		{
			_manager.LoadImageForContainer(_links.SpecialOfferShopItem, image);
		}

		/// <summary>
		/// The shop lookup is silent, so a miss is not logged here. In the editor, a miss falls
		/// back to the EditorLinks scene object and sets the sprite directly on each entry whose
		/// NameId matches.
		/// </summary>
		public void LoadShopSprite(string nameId, Image image, Action onLoad)
		{
			bool spriteLoaded = LoadImageForContainer(image, nameId, _shopItemPaths, "shop item", onLoad,
				silent: true);

			if (!spriteLoaded && Share.IsEditor)
			{
				var editorLinks = Object.FindObjectOfType<EditorLinks>();
				if (editorLinks != null && editorLinks.ShopSprites != null)
					for (var i = 0; i < editorLinks.ShopSprites.Length; i++)
					{
						BuildingLinks.BuildingShopSprite bsp = editorLinks.ShopSprites[i];
						if (bsp.NameId == nameId)
						{
							Sprite spr = bsp.ShopSprite;
							image.sprite = spr;
							if (onLoad != null)
								onLoad();
						}
					}
			}
		}

		/// <summary>
		/// Ids above zero are shifted down by one to index ShopGemsPaths. For example, id 3 reads
		/// index 2, while id 0 stays at index 0 and also reads the first entry.
		/// </summary>
		public void LoadGemsSprite(int id, Image image)
		{
			if (id > 0)
				id--;
			LoadImageForContainer(image, id, _links.ShopGemsPaths, "gems");
		}

		/// <summary>
		/// Each non-null image is mapped to the atlas sprite name "Left" or "Right"; a null image
		/// is simply left out of the map.
		/// </summary>
		public void AddShapesSpritesToLoad(SyncImageLoader loader, Image imageLeft, Image imageRight)
		{
			var dic = new Dictionary<Image, string>();
			if (imageLeft != null)
				dic[imageLeft] = "Left";
			if (imageRight != null)
				dic[imageRight] = "Right";
			loader.Add(_links.ShapesAtlasParams, dic, fileNotFoundWarning: true);
		}

		public void LoadShapeSprites(Image imageLeft, Image imageRight, Action onLoad = null)
		{
			var dic = new Dictionary<Image, string>();
			if (imageLeft != null)
				dic[imageLeft] = "Left";
			if (imageRight != null)
				dic[imageRight] = "Right";
			_manager.LoadSpritesFromAtlas(_links.ShapesAtlasParams, dic, onLoad, fileNotFoundWarning: true);
		}

		public void LoadPvpSprite(RawImage image, Action onLoad = null)
		{
			string path = _links.PvpSpritePath;
			_manager.LoadImageForContainer(path, image, onLoad, true);
		}

		public void LoadPvpOrPveSprite(RawImage image, Action onLoad = null)
		{
			string path = _links.PvpOrPveSpritePath;
			_manager.LoadImageForContainer(path, image, onLoad, true);
		}

		public void LoadFightResultSprites(Image bgImage1, Image bgImage2, Image skullImage1, Image skullImage2,
			Action onLoad)
		{
			// A collection initializer calls Add, so all four images must be non-null and
			// distinct, or Dictionary throws before anything loads.
			_manager.LoadSpritesFromAtlas(_links.FightResultAtlasParams, new Dictionary<Image, string>
			{
				{bgImage1, "FightResultBg"},
				{bgImage2, "FightResultBg"},
				{skullImage1, "FightResultSkull"},
				{skullImage2, "FightResultSkull"}
			}, onLoad, true);
		}

		/// <summary>
		/// Everything goes into one loader and one Commit with onLoad. A victory adds the win
		/// halves and the shine texture; a defeat adds only the lose halves. The shapes atlas is
		/// added in both cases.
		/// </summary>
		public void LoadWinLoseImages(bool victory, Image resultImageL, Image resultImageR, Image shapesL, Image shapesR,
			GraphicWithTextureAndSprite victoryShineParticles, Action onLoad)
		{
			SyncImageLoader loader = _manager.GetSyncLoader();
			if (victory)
			{
				loader.Add(_links.WinSpriteLPath, resultImageL, placeBorders: true)
					.Add(_links.WinSpriteRPath, resultImageR, placeBorders: true)
					.Add(_links.ShineFlareBigTexture, victoryShineParticles, placeBorders: true);
			}
			else
			{
				loader.Add(_links.LoseSpriteLPath, resultImageL, placeBorders: true)
					.Add(_links.LoseSpriteRPath, resultImageR, placeBorders: true);
			}

			var dic = new Dictionary<Image, string>();
			if (shapesL != null)
				dic[shapesL] = "Left";
			if (shapesR != null)
				dic[shapesR] = "Right";
			loader.Add(_links.ShapesAtlasParams, dic, fileNotFoundWarning: true);

			loader.Commit(onLoad);
		}

		/// <summary>
		/// npc must not be null, since TryGetValue throws on a null key. An unknown NPC just leaves
		/// npcImage out while the bonus background still loads.
		/// </summary>
		public void LoadLinkLayerImages(Image npcImage, string npc, Image bonusImage, Action onLoad)
		{
			SyncImageLoader loader = _manager.GetSyncLoader();

			string path;
			if (_npcPaths.TryGetValue(npc, out path))
			{
				loader.Add(path, npcImage, placeBorders: true);
			}

			loader.Add(_links.SpecialOfferProfitBg, bonusImage, placeBorders: true)
				.Commit(onLoad);
		}

		/// <summary>
		/// Returns 1 only on mobile with a screen at most 1500 pixels wide; for example, a
		/// 1080-wide phone gets 1 and a 2048-wide tablet gets 0. LeagueIcons must then have at
		/// least two entries.
		/// </summary>
		private static int LeagueIconVersion()
		{
			// mobile x2
			return (Platform.Mobile && Screen.width <= 1500) ? 1 : 0;
		}

		/// <summary>
		/// A league with no path leaves leagueImage untouched. Leagues 1 to 3 use the first
		/// decoration, league 4 uses the second, and any other league unloads decorImage with the
		/// default delay.
		/// </summary>
		public void LoadLeagueIconImage(Image leagueImage, Image decorImage, int league, Action onLoad)
		{
			string path;
			int index = LeagueIconVersion();

			SyncImageLoader loader = _manager.GetSyncLoader();
			if (_leagueIconPaths[index].TryGetValue(league, out path))
			{
				loader.Add(path, leagueImage);
			}
			if (decorImage != null)
				if (league == 1 || league == 2 || league == 3)
				{
					loader.Add(_links.LeagueIcons[index].LeagueDecoration1, decorImage);
				}
				else if (league == 4)
				{
					loader.Add(_links.LeagueIcons[index].LeagueDecoration2, decorImage);
				}
				else
					UnloadSpriteFromImage(decorImage);

			loader.Commit(onLoad);
		}

		/// <summary>
		/// Preloads leagues in the half-open range [from, to). For example, from 2 to 5 stores
		/// leagues 2, 3 and 4. It adds Decoration1 because 2 &lt;= 3 and 5 &gt; 1, and Decoration2
		/// because 2 &lt;= 4 and 5 &gt; 4.
		/// </summary>
		public void StorageLoadLeagueIconImages(int from, int to, bool loadDecoration, Action callback)
		{
			int index = LeagueIconVersion();

			StorageLoader loader = _manager.StorageLoader;
			for (int i = from; i < to; i++)
			{
				string path;
				if (_leagueIconPaths[index].TryGetValue(i, out path))
				{
					loader.AddSprite(path);
				}
			}

			if (loadDecoration)
			{
				if (from <= 3 && to > 1)
					loader.AddSprite(_links.LeagueIcons[index].LeagueDecoration1);
				if (from <= 4 && to > 4)
					loader.AddSprite(_links.LeagueIcons[index].LeagueDecoration2);
			}

			loader.Commit(callback);
		}

		/// <summary>
		/// Example: league 4 gives the range [4, 5), which adds only Decoration2. League 0 gives
		/// [0, 1) and adds no decoration, because 1 &gt; 1 fails.
		/// </summary>
		public void StorageLoadLeagueIconImage(int league, bool loadDecoration, Action callback)
		{
			StorageLoadLeagueIconImages(league, league + 1, loadDecoration, callback);
		}

		/// <summary>
		/// leagueImages[i] shows league i + from. decorImages needs an entry at every index whose
		/// league falls in 1 to 4. There is no null check on decorImages here, unlike
		/// LoadLeagueIconImage.
		/// </summary>
		public void SyncLoadLeagueIconImages(Image[] leagueImages, Image[] decorImages, int from, Action callback)
		{
			int index = LeagueIconVersion();

			SyncImageLoader loader = _manager.GetSyncLoader();
			for (int i = 0; i < leagueImages.Length; i++)
			{
				int league = i + from;
				string path;
				if (_leagueIconPaths[index].TryGetValue(league, out path))
				{
					loader.Add(path, leagueImages[i]);
				}

				if (league >= 1 && league <= 3)
				{
					loader.Add(_links.LeagueIcons[index].LeagueDecoration1, decorImages[i]);
				}
				else if (league == 4)
				{
					loader.Add(_links.LeagueIcons[index].LeagueDecoration2, decorImages[i]);
				}
			}

			loader.Commit(callback);
		}

		/// <summary>
		/// The same Image gets two textures, bound to the material properties "_ShapeTex" and
		/// "_PatternTex". UnloadClanIconImages releases exactly these two names.
		/// </summary>
		public void AddClanIconImageToLoader(SyncImageLoader loader, Image image)
		{
			loader.Add(_links.ClanIconShapes, image, "_ShapeTex")
				.Add(_links.ClanIconPattern, image, "_PatternTex");
		}

		public void LoadClanIconImages(Image[] images, Action callback)
		{
			SyncImageLoader loader = _manager.GetSyncLoader();
			for (int i = 0; i < images.Length; i++)
			{
				Image image = images[i];
				loader.Add(_links.ClanIconShapes, image, "_ShapeTex")
					.Add(_links.ClanIconPattern, image, "_PatternTex");
			}

			loader.Commit(callback);
		}

		public void LoadClanIconImages(Image image, Action callback)
		{
			SyncImageLoader loader = _manager.GetSyncLoader();
			loader.Add(_links.ClanIconShapes, image, "_ShapeTex")
				.Add(_links.ClanIconPattern, image, "_PatternTex");

			loader.Commit(callback);
		}

		public void UnloadClanIconImages(Image image)
		{
			UnloadMaterialImages(image, "_ShapeTex", "_PatternTex");
		}

		/// <summary>
		/// The loader is returned without Commit, so the caller must add anything else and then
		/// commit it; the gem bunches always use the first gems path.
		/// </summary>
		public SyncImageLoader LoadSpecialOfferImages(Image[] timerBg, Image[] gemsBunch, Image profitBg, Image backlight)
		{
			SyncImageLoader loader = _manager.GetSyncLoader();
			for (var i = 0; i < timerBg.Length; i++)
				loader.Add(_links.SpecialOfferPurpleRibbon, timerBg[i], placeBorders: true);
			for (var i = 0; i < gemsBunch.Length; i++)
				loader.Add(_links.ShopGemsPaths[0], gemsBunch[i], placeBorders: true);
			loader.Add(_links.SpecialOfferProfitBg, profitBg, placeBorders: true)
				.Add(_links.SpecialOfferBacklight, backlight, placeBorders: true);
			return loader;
		}

		public void AddBuildingSpriteToLoad(SyncImageLoader loader, Image image, string bld)
		{
			string path;
			if (_shopItemPaths.TryGetValue(bld, out path))
			{
				loader.Add(path, image);
			}
		}

		/// <summary>
		/// Only the Spell type with a known id is added. Any other non-Unit type, or an unknown id,
		/// adds nothing and does not call onLoad.
		/// </summary>
		public void AddWeaponSpriteToLoad(SyncImageLoader loader, WeaponType type, int id, int lvl, Image image, Action onLoad = null)
		{
			if (type == WeaponType.Unit)
			{
				Debug.LogErrorFormat("Trying to add unit sprite to load, id {0}, lvl {1}, image {2}", id, lvl, image == null ? "null" : image.gameObject.FullName());
			}
			else
			{
				string path;
				if (type == WeaponType.Spell && _spellPaths.TryGetValue(id, out path))
				{
					loader.Add(path, image, onLoad, placeBorders: true);
				}
			}
		}

		/// <summary>
		/// Uses the same id-minus-one shift as LoadGemsSprite, but an index outside the array is
		/// skipped without a warning.
		/// </summary>
		public void AddGemsSpriteToLoad(SyncImageLoader loader, Image image, int id, Action onLoad = null)
		{
			if (id > 0)
				id--;
			if (0 <= id && id < _links.ShopGemsPaths.Length)
			{
				loader.Add(_links.ShopGemsPaths[id], image, onLoad, placeBorders: true);
			}
		}

		public void AddShopResourceSpriteToLoad(SyncImageLoader loader, Image image, int id, Action onLoad = null)
		{
			if (0 <= id && id < _links.ShopResourcesPaths.Length)
			{
				loader.Add(_links.ShopResourcesPaths[id], image, onLoad, placeBorders: true);
			}
		}

		public void AddGoldSpriteToLoad(SyncImageLoader loader, Image image)
		{
			// Always uses index 2 of ShopResourcesPaths, and goes through the same range check.
			AddShopResourceSpriteToLoad(loader, image, 2);
		}

		public void AddSpecialOfferStripe(SyncImageLoader loader, Image stripeImage)
		{
			loader.Add(_links.SpecialOfferStripe, stripeImage, placeBorders: true);
		}

		public void AddShieldToLoad(SyncImageLoader loader, Image image, int id, Action onLoad = null)
		{
			if (0 <= id && id < _links.ShopShieldPaths.Length)
				loader.Add(_links.ShopShieldPaths[id], image, onLoad, placeBorders: true);
		}

		public void AddShopCategoryToLoad(SyncImageLoader loader, Image image, string category)
		{
			string path;
			if (_shopCategoriePaths.TryGetValue(category, out path))
			{
				loader.Add(path, image, placeBorders: true);
			}
		}

		/// <summary>
		/// On a miss, onLoad is called at once rather than through the loader. In the editor, the
		/// container is first unloaded with zero delay and then given the EditorLinks sprite, which
		/// may be null.
		/// </summary>
		public void AddShopSpriteToLoad(SyncImageLoader loader, Image image, string name, Action onLoad)
		{
			string path;
			if (_shopItemPaths.TryGetValue(name, out path))
			{
				loader.Add(path, image, onLoad, placeBorders: true, silent: true);
			}
			else
			{
				if (!Share.IsEditor)
					Debug.LogWarningFormat("shop sprite was not found for image {0}", name);
				else
				{
					Sprite spr = EditorShopSprite(name);
					_manager.UnloadImageFromContainer(image, 0, false, Share.IsEditor);
					image.sprite = spr;
				}

				if (onLoad != null)
					onLoad();
			}
		}

		public void AddPveCampaighSpriteToLoad(SyncImageLoader loader, Image image, PveCampaignSprite type)
		{
			loader.Add(SpritePath(type), image, placeBorders: true);
		}

		#region Loading to storage

		/// <summary>
		/// The stages build on each other: stage 0 runs Base1, which goes on through Base2, Base3
		/// and Base4, while stage 3 runs Base4 alone. Any other stage commits an empty loader.
		/// </summary>
		public void LoadTutorialImages(int stage)
		{
			StorageLoader loader = _manager.StorageLoader;
			if (stage == 0)
				LoadBase1Images(loader);
			else if (stage == 1)
				LoadBase2Images(loader);
			else if (stage == 2)
				LoadBase3Images(loader);
			else if (stage == 3)
				LoadBase4Images(loader);
			loader.Commit();
		}

		public void AddTutorialSpriteToLoad(SyncImageLoader loader, Image image, TutorialSprite type)
		{
			loader.Add(SpritePath(type), image, placeBorders: true);
		}

		/// <summary>
		/// Indexes _npcPaths directly, so the helper keys requested must exist in NpcPaths, or a
		/// KeyNotFoundException stops the preload.
		/// </summary>
		private void AddHelperSpriteToLoad(StorageLoader loader, bool simple, bool explain, bool fear)
		{
			if (simple)
				loader.AddSprite(_npcPaths["helper_1"]).AddSprite(_npcPaths["helper_2"]);
			if (explain)
				loader.AddSprite(_npcPaths["helperexplain_1"]).AddSprite(_npcPaths["helperexplain_2"]);
			if (fear)
				loader.AddSprite(_npcPaths["helperfear_1"]).AddSprite(_npcPaths["helperfear_2"]);
		}

		private void AddRobot1SpriteToLoad(StorageLoader loader)
		{
			loader.AddSprite(_npcPaths["robot1_1"]).AddSprite(_npcPaths["robot1_2"]).AddSprite(_links.EnemiesBgPath);
		}

		/// <summary>
		/// Reads the building indices listed under the category in the city config. Buildings
		/// without a shop path are skipped and only logged in debug or pre builds.
		/// </summary>
		private void AddShopCategoryToLoad(StorageLoader loader, string category)
		{
			Config cityConfig = Share.ConfigCity;
			foreach (int ind in cityConfig.Shop.Categories[category])
			{
				BuildingDescription bld = Share.ConfigCity.Building[ind];
				if (_shopItemPaths.ContainsKey(bld.Name))
				{
					loader.AddSprite(_shopItemPaths[bld.Name]);
				}
				else if (Share.IsDebug || Share.IsPre)
				{
					Debug.LogWarningFormat("Unknown shop item: {0}", bld.Name);
				}
			}
		}

		/// <summary>
		/// Adds sprites in groups separated by PackDone: tutorial and helper sprites first, then
		/// robot and NPC sprites, then the Base2 chain.
		/// </summary>
		private void LoadBase1Images(StorageLoader loader)
		{
			loader.AddSprite(_links.TutorialArrow);
			AddHelperSpriteToLoad(loader, true, true, false);
			AddRotationLessonImages(loader);
			loader.PackDone();

			AddRobot1SpriteToLoad(loader);
			loader.AddSprite(_npcPaths["bender"])
				.AddSprite(_npcPaths["james"])
				.PackDone();
			LoadBase2Images(loader);
		}

		/// <summary>
		/// Adds every PveCampaignSprite value. Each quest button key must exist in
		/// _questButtonsPaths, because it is looked up with the indexer.
		/// </summary>
		private void LoadPveImages(StorageLoader loader, params string[] questButtons)
		{
			foreach (PveCampaignSprite spr in Enum.GetValues(typeof(PveCampaignSprite)))
				loader.AddSprite(SpritePath(spr));
			for (int i = 0; i < questButtons.Length; i++)
				loader.AddSprite(_questButtonsPaths[questButtons[i]]);
			loader
				.AddTexture2D(_links.PvpSpritePath)
				.AddTexture2D(_links.PvpOrPveSpritePath)
				.AddTexture2D(_links.ShapesAtlasParams.Path)

				.AddSprite(_links.BattleStar)
				.AddSprite(_links.WinSpriteLPath)
				.AddSprite(_links.WinSpriteRPath)
				.AddUnityObj(_links.ShineFlareBigTexture)

				.PackDone();
		}

		private void LoadHandAndAreaImages(StorageLoader loader)
		{
			// load hand and highlight area
			loader.AddSprite(_links.TutorialHand)
				.AddSprite(_links.TutorialArea2)
				.AddSprite(_links.TutorialArea1);
		}

		// common sprites for base2Bonus, base2New, base3Bonus, base3New
		private void LoadBase2Images(StorageLoader loader)
		{
			loader.AddSprite(_links.TutorialArrow);
			AddHelperSpriteToLoad(loader, true, true, true);
			AddRobot1SpriteToLoad(loader);
			loader.PackDone();

			AddShopCategoryToLoad(loader, "defence");
			loader.PackDone();

			LoadHandAndAreaImages(loader);
			LoadPveImages(loader);
			loader.PackDone();

			LoadBase3Images(loader);
		}

		// common sprites for base3Bonus, base3New, base4Bonus, base4New
		private void LoadBase3Images(StorageLoader loader)
		{
			loader.AddSprite(_links.TutorialArrow);
			AddHelperSpriteToLoad(loader, true, true, true);
			AddRobot1SpriteToLoad(loader);

			AddShopCategoryToLoad(loader, "resources");
			AddShopCategoryToLoad(loader, "army");

			LoadHandAndAreaImages(loader);
			LoadPveImages(loader, "chest", "mob_piranha", "destination");
			loader.AddSprite(_links.PrevNextButton);
			loader.PackDone();
			LoadBase4Images(loader);
		}

		/// <summary>
		/// The two checks are independent, so a platform where both flags hold adds the touch
		/// sprites and the mouse sprite.
		/// </summary>
		private void AddRotationLessonImages(StorageLoader loader)
		{
			if (Platform.MobileWithEditor)
			{
				loader
					.AddSprite(_links.TutorialHand3Fingers)
					.AddSprite(_links.TutorialHandRotation)
					.AddSprite(_links.TutorialArea3);
			}
			if (Platform.StandaloneWithEditor)
			{
				loader
					.AddSprite(_links.TutorialMouseRightButton);
			}
		}

		// common sprites for base4Bonus, base4New, base3?
		private void LoadBase4Images(StorageLoader loader)
		{
			loader.AddSprite(_links.TutorialArrow);
			AddHelperSpriteToLoad(loader, true, true, false);

			AddShopCategoryToLoad(loader, "army");
			AddShopCategoryToLoad(loader, "defence");
			AddShopCategoryToLoad(loader, "resources");

			AddRotationLessonImages(loader);
			loader.PackDone();
		}
		#endregion

		/// <summary>
		/// Records an image that was set outside the manager under the given path; addUsage is
		/// passed straight through.
		/// </summary>
		public void StoreImage(Image image, string path, bool addUsage)
		{
			_manager.StoreLoadedImage(image, path, addUsage);
		}

		public void StoreImage(RawImage image, string path, bool addUsage)
		{
			_manager.StoreLoadedImage(image, path, addUsage);
		}

		/// <summary>
		/// In the editor, silent is always forced on, whatever the caller passed.
		/// </summary>
		public void UnloadSpriteFromImage(Image image, bool forceUnload = false, bool silent = false,
			float delay = DefaultUnloadDelay, Action callback = null)
		{
			silent |= Share.IsEditor;
			_manager.UnloadImageFromContainer(image, delay, forceUnload, silent, callback);
		}

		/// <summary>
		/// Each image is unloaded with the defaults: no force, not silent, default delay.
		/// </summary>
		public void UnloadSpritesFromImages(params Image[] images)
		{
			for (int i = 0; i < images.Length; i++)
				UnloadSpriteFromImage(images[i]);
		}

		public void UnloadFromGraphic(GraphicWithTextureAndSprite container, bool silent = false)
		{
			_manager.UnloadImageFromContainer(container, silent: silent);
		}

		public void UnloadSpriteFromTexture(RawImage image, bool forceUnload = false, bool silent = false,
			float delay = DefaultUnloadDelay)
		{
			_manager.UnloadImageFromContainer(image, delay, forceUnload, silent);
		}

		public void UnloadTextureFromMaterial(Renderer container)
		{
			_manager.UnloadImageFromContainer(container);
		}

		public void UnloadSpriteFromSpriteRenderer(SpriteRenderer spriteRenderer, bool forceUnload = false,
			bool silent = false, float delay = DefaultUnloadDelay)
		{
			_manager.UnloadImageFromContainer(spriteRenderer, delay, forceUnload, silent);
		}

		/// <summary>
		/// Unloads each named material texture in the given order.
		/// </summary>
		private void UnloadMaterialImages(Image image, params string[] textureNames)
		{
			for (var i = 0; i < textureNames.Length; i++)
				_manager.UnloadImageFromMaterial(image, textureNames[i]);
		}

		/// <summary>
		/// Storage-loaded images are only included when unloadStorage is true.
		/// </summary>
		public void UnloadUnusedImages(bool unloadStorage = false)
		{
			_manager.UnloadUnusedImages(unloadStorage);
		}

		public void LogLoadedObjs()
		{
			_manager.PrintAllLoadedObjs();
		}

		/// <summary>
		/// Returns an empty string when no links are set, and throws for an enum value without a
		/// case, so a new TutorialSprite member needs a case here.
		/// </summary>
		private string SpritePath(TutorialSprite type)
		{
			if (_links == null)
				return string.Empty;
			switch (type)
			{
				case TutorialSprite.Area1:
					return _links.TutorialArea1;
				case TutorialSprite.Area2:
					return _links.TutorialArea2;
				case TutorialSprite.Area3:
					return _links.TutorialArea3;
				case TutorialSprite.Arrow:
					return _links.TutorialArrow;
				case TutorialSprite.Hand:
					return _links.TutorialHand;
				case TutorialSprite.Hand3Fingers:
					return _links.TutorialHand3Fingers;
				case TutorialSprite.HandRotation:
					return _links.TutorialHandRotation;
				case TutorialSprite.MouseRightButton:
					return _links.TutorialMouseRightButton;
				default:
					throw new ArgumentOutOfRangeException("type", type, null);
			}
		}

		/// <summary>
		/// Same rules as the TutorialSprite overload. LoadPveImages walks every PveCampaignSprite
		/// value, so a member without a case throws during the tutorial preload.
		/// </summary>
		private string SpritePath(PveCampaignSprite type)
		{
			if (_links == null)
				return string.Empty;
			switch (type)
			{
				case PveCampaignSprite.Island:
					return _links.PveCampaignIsland;
				case PveCampaignSprite.Factory:
					return _links.PveCampaignFactory;
				case PveCampaignSprite.FactoryRuined:
					return _links.PveCampaignFactoryRuined;
				case PveCampaignSprite.Lock:
					return _links.PveCampaignLock;
				case PveCampaignSprite.Robot:
					return _links.PveCampaignRobot;
				default:
					throw new ArgumentOutOfRangeException("type", type, null);
			}
		}

		/// <summary>
		/// Returns the sprite of the first EditorLinks entry whose NameId matches, or null when
		/// there is no such object or match.
		/// </summary>
		private static Sprite EditorShopSprite(string nameId)
		{
			var editorLinks = Object.FindObjectOfType<EditorLinks>();
			if (editorLinks != null && editorLinks.ShopSprites != null)
				for (var i = 0; i < editorLinks.ShopSprites.Length; i++)
				{
					BuildingLinks.BuildingShopSprite bsp = editorLinks.ShopSprites[i];
					if (bsp.NameId == nameId)
					{
						return bsp.ShopSprite;
					}
				}

			return null;
		}
	}
}
