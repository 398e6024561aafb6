using System;
using KeyStates = Mellero.Engine.Input.KeyStates;
using GameState = Mellero.Engine.Input.GameState;
using StateType = Mellero.Engine.Input.StateType;
using LogType = Mellero.Engine.DebugDialog.LogEntry.LogType;
using Mellero.Common;
using System.Linq;
using System.Collections.Generic;
using Mellero.Common.Rom;
using Mellero.Common.Resource;
using VarType = Mellero.Common.VariableDefs.VarType;
using Entry = Mellero.Common.VariableDefs.Entry;
using Mellero.Engine;

namespace BririVan {
	public class HelperClass {
		/// <summary>
		///     A method that allows you to write a log to the Debug Dialog.
		/// </summary>
		public void PushLog(string message, string sender = "DGTEST", LogType type = LogType.INFO) =>
			GameMain.PushLog(type, sender, message, false);

		public bool CancelButtonPressed(GameState gameState = GameState.WALK) {
            return Input.KeyTest(StateType.REPEAT, KeyStates.CANCEL, gameState);
        }

		/// <summary>
		/// Uses TRIGGER instead of REPEAT, so holding the button does not fire again the way the other
		/// buttons do.
		/// </summary>
		public bool ActionButtonPressed(GameState gameState = GameState.WALK) {
			return Input.KeyTest(StateType.TRIGGER, KeyStates.DECIDE, gameState);
		}

		public bool RightButtonPressed(GameState gameState = GameState.WALK) {
			return Input.KeyTest(StateType.REPEAT, KeyStates.RIGHT, gameState);
		}

		public bool LeftButtonPressed(GameState gameState = GameState.WALK) {
			return Input.KeyTest(StateType.REPEAT, KeyStates.LEFT, gameState);
		}

		public bool UpButtonPressed(GameState gameState = GameState.WALK) {
			return Input.KeyTest(StateType.REPEAT, KeyStates.UP, gameState);
		}

		public bool DownButtonPressed(GameState gameState = GameState.WALK) {
			return Input.KeyTest(StateType.REPEAT, KeyStates.DOWN, gameState);
		}

		/// <summary>
		///     A simple method that allows you to play a sound without the use of flags.
		///     The catalog is used to determine if the sound exists in the engine and will not play if it does not.
		/// </summary>
		/// <param name="catalog">The engine's catalog class.</param>
		/// <param name="audioName">The name of the sound you wish to play.</param>
		/// <param name="volume">The playback volume (100 is full volume).</param>
		/// <param name="tempo">The playback speed (100 is set for 1x).</param>
		/// <param name="availableSounds">
		///     A list of all the sound resources in your game.
		///     Using this parameter will reduce processing time by taking the responsibility of querying out of the hands of
		///     the method.
		/// </param>
		public void PlaySound(Catalog catalog, string audioName, double volume = 100.0, double tempo = 100, IList<SoundResource> availableSounds = null) {
			if (availableSounds == null) {
				// Building the sound list scans the full catalog on every call, which is why
				// callers that play often can pass a prepared list.
				availableSounds = catalog.getFullList().OfType<SoundResource>().ToList();
			}

			// Names are compared exactly and case-sensitively; an unknown name plays nothing and
			// raises no error.
			var chosenSound = availableSounds.FirstOrDefault(x => x.Name == audioName);

			if (chosenSound == null) {
                return;
            }

			// Volume and tempo are percentages scaled to 0-1 factors, e.g. volume 50 becomes 0.5
			// and tempo 150 becomes 1.5.
			Audio.PlaySound(Audio.LoadSound(chosenSound), 0, (float) volume / 100f, (float) tempo / 100f,
			                Audio.SoundType.Normal);
		}

		/// <summary>
		///     A useful tool that gets the tags out of documents. Does not use a catalog.
		/// </summary>
		/// <param name="tags">The complete list of tags. Passed in to avoid stale data.</param>
		/// <param name="tagToFind">The tag to filter for.</param>
		/// <returns>The tag provided, if found.</returns>
		public string GetTag(string tags, string tagToFind) {
			// Lower-cases the whole text before matching, so tagToFind must already be lower case
			// or it never matches; the returned line is lower case too.
			return tags.ToLower()
			           .Split(new[] {Environment.NewLine}, StringSplitOptions.None)
			           .FirstOrDefault(x => x.Contains(tagToFind));
		}

		/// <summary>
		///     A tool that gets a list of strings out of documents. Does not use a catalog.
		/// </summary>
		/// <param name="tags">The complete list of tags. Passed in to avoid stale data.</param>
		/// <param name="tagsToFind">The tag to filter for.</param>
		/// <returns>The tags found.</returns>
		public IList<string> GetTags(string tags, string tagsToFind) {
			return tags.ToLower()
			           .Split(new[] {Environment.NewLine}, StringSplitOptions.None)
			           .Where(x => x.Contains(tagsToFind))
			           .ToList();
		}

		/// <summary>
		///     A process that extracts the parameters from the tags.
		/// </summary>
		/// <param name="tag">The tag returned from using the GetTag method.</param>
		/// <returns>The contents of the chosen tag.</returns>
		public string GetTagContents(string tag) {
			// IndexOf returns -1 when "(" is absent, so adding 1 makes start 0; start of 0
			// therefore means no opening bracket.
			var start = tag.IndexOf("(", StringComparison.CurrentCultureIgnoreCase) + 1;
			var end = tag.IndexOf(")", StringComparison.CurrentCultureIgnoreCase);

			if (start == 0 || end == -1) {
			    return string.Empty;
			}

			// Takes the text between the first "(" and the first ")", e.g. "size(3,4)" gives start
			// 5, end 8 and returns "3,4". A ")" before the "(" makes the length negative and
			// Substring throws.
			return tag.Substring(start, end - start);
		}

		/// <summary>
		///     A cheated way to get Chunk data from a catalog method.
		/// </summary>
		/// <typeparam name="T">The chunk you wish to fetch.</typeparam>
		/// <param name="catalog">The engine's catalog class.</param>
		/// <param name="chunkId">The ID of the chunk you wish to fetch.</param>
        public T GetChunkData<T>(Catalog catalog, Guid chunkId) where T : IChunk, new() {
            // Only the first chunk with this ID is read; any further chunks are ignored.
            var chunk = catalog.getFilteredExtraChunkList(chunkId).FirstOrDefault();
			if (chunk == null) {
			    // No matching chunk gives default(T), which is null for class types and a zeroed
			    // value for struct types, so callers must check it.
			    return default(T);
			}

			var element = new T();
			chunk.readChunk(element);
			return element;
        }

		public IList<T> GetChunkList<T>(Catalog catalog, Guid chunkId) where T : IChunk, new() {
			var chunks = catalog.getFilteredExtraChunkList(chunkId);
			var chunkList = new List<T>();

			if (!chunks.Any()) {
			    return chunkList;
			}

			foreach (var chunk in chunks) {
				var element = new T();
				chunk.readChunk(element);
				chunkList.Add(element);
			}

			return chunkList;
		}

    	/// <summary>
    	/// A method that allows you to create a new game variable that can be accessed through button adapters.
		/// </summary>
		public void CreateVariableDefinition(Catalog catalog, string entryName, VarType entryType = VarType.SW) {
			var variableList = catalog.getGameSettings().varDefs;
			var entryList = variableList.getVariableEntries().ToList();
			var newVar = new Entry {
				id = variableList.getUniqueID(Guid.Empty),
				evGuid = Guid.Empty,
				name = entryName,
				type = entryType
			};

			// An entry with the same name is never added twice, though an ID is still reserved
			// with getUniqueID before the check.
			if (entryList.All(x => x.name != newVar.name)) {
				variableList.addEntry(newVar);
			}
		}

		public bool GameHasBeenSaved(Catalog catalog, MapScene mapScene) {
			// The cast throws InvalidCastException if the map's menu window is not a
			// LayoutMenuController.
			var layoutManager = ((LayoutMenuController) mapScene.menuWindow).toast;

			// Counts as saved only while the toast is visible and shows the glossary's saved text,
			// so this is true for as long as that toast stays on screen.
			return layoutManager.SelectProp.MessageString == catalog.getGameSettings().glossary.saved &&
			       layoutManager.IsVisibleLayout();
		}
	}
}
