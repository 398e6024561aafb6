/*
 * Runs a menu screen where the player rebinds keyboard and gamepad inputs. Decide on a binding row
 * locks the menu and opens a waiting message. Select then steps a state machine each frame: it
 * waits for every input to be released, takes the first held key or pad input, writes its name
 * into the game's input bindings, and waits for release again before unlocking. A clone of the
 * bindings taken at setup lets Cancel or a cancel item restore them after a yes/no dialog. Closing
 * the window keeps the changes and reinitializes Input.
 */
using SharpBrimeTix;
using System;
using System.Collections.Generic;
using System.Linq;

using Mellero.Common.GameData;

namespace Mellero.Engine
{
	internal class LayoutStateInputBinding : AbstractLayoutState
	{
		/// <summary>
		/// Capture flow: Select, then WaitForNoInput, WaitKeyInput and WaitForNoInput2, then back
		/// to Select. AwaitingDecision is entered while a yes/no dialog is open, and Finish once
		/// the screen has been left. None is handled like Select.
		/// </summary>
		enum State
		{
			None = -1,
			Select,
			WaitForNoInput,
			WaitKeyInput,
			WaitForNoInput2,
			AwaitingDecision,

			Finish,
		}
		State state = State.None;

		/// <summary>
		/// Key and Pad are both read through a SharpZalvabexIO.Controller, and Direct through a
		/// DirectInputController. Enum.GetValues over this enum decides which wrappers
		/// InitializeKeyInput builds.
		/// </summary>
		enum Device
		{
			Key = 0,
			Pad,
			Direct,
		}
		/// <summary>
		/// Holds one wrapper per Device. InitializeKeyInput fills it and ReleaseController empties
		/// it, so it stays empty in preview mode or without a layout manager.
		/// </summary>
		Dictionary<Device, InputDevice> controllers = new Dictionary<Device, InputDevice>();
		/// <summary>
		/// Gives the three device kinds one interface. Each method branches on the device kind to
		/// the one backend it created. After Release, getValue returns 0 and isHold and isDown
		/// return false.
		/// </summary>
		class InputDevice
		{
			Device device;
			SharpZalvabexIO.Controller controller;
			DirectInputController directInput;

			internal InputDevice(Device dev)
			{
				device = dev;
				// Only one of the two backends is ever created, so the other field stays null.
				if( device == Device.Key || device == Device.Pad )
				{
					controller = new SharpZalvabexIO.Controller();
				}
				else
				if( device == Device.Direct )
				{
					directInput = new DirectInputController();
				}
			}
			internal void Release()
			{
				if( controller != null )
				{
					controller.Release();
					controller = null;
				}
				if( directInput != null )
				{
					directInput.Release();
					directInput = null;
				}
			}
			internal void addInput(string name, int deviceId, SharpZalvabexIO.INPUTID inputId, float threshold)
			{
				if( device == Device.Key || device == Device.Pad )
				{
					controller?.addInput(name, deviceId, inputId, threshold);
				}
				else
				if( device == Device.Direct )
				{
					directInput?.addInput(name, deviceId, inputId, threshold);
				}
			}
			internal void update(float deltaTime)
			{
				if( device == Device.Key || device == Device.Pad )
				{
					controller?.update(deltaTime);
				}
				else
				if( device == Device.Direct )
				{
					// The Direct backend is refreshed by polling its pad, and deltaTime is not
					// used for it.
					directInput?.pad?.Poll();
				}
			}
			internal float getValue(string name)
			{
				if( device == Device.Key || device == Device.Pad )
				{
					return controller != null ? controller.getValue(name) : 0.0f;
				}
				else
				if( device == Device.Direct )
				{
					// 0.0f is passed as the value to fall back on for the Direct backend.
					return directInput != null ? directInput.getValue(name, 0.0f) : 0.0f;
				}

				return 0.0f;
			}
			internal bool isHold(string name)
			{
				if( device == Device.Key || device == Device.Pad )
				{
					return controller != null ? controller.isHold(name) : false;
				}
				else
				if( device == Device.Direct )
				{
					return directInput != null ? directInput.isHold(name) : false;
				}

				return false;
			}
			internal bool isDown(string name)
			{
				if( device == Device.Key || device == Device.Pad )
				{
					return controller != null ? controller.isDown(name) : false;
				}
				else
				if( device == Device.Direct )
				{
					return directInput != null ? directInput.isDown(name) : false;
				}

				return false;
			}
		}

		/// <summary>
		/// Key codes that can be captured from the keyboard, in scan order. When several keys are
		/// held, the one listed first is the one that gets bound.
		/// </summary>
		static readonly List<BindPropertyGenerator.KeyCode> keyCodeTable = new List<BindPropertyGenerator.KeyCode>() {
			BindPropertyGenerator.KeyCode.Backspace,

			BindPropertyGenerator.KeyCode.Tab,

			BindPropertyGenerator.KeyCode.Enter,

			BindPropertyGenerator.KeyCode.Pause,

			BindPropertyGenerator.KeyCode.CapsLock,

			BindPropertyGenerator.KeyCode.Escape,

			BindPropertyGenerator.KeyCode.Space,
			BindPropertyGenerator.KeyCode.PageUp,
			BindPropertyGenerator.KeyCode.PageDown,
			BindPropertyGenerator.KeyCode.End,
			BindPropertyGenerator.KeyCode.Home,
			BindPropertyGenerator.KeyCode.LeftArrow,
			BindPropertyGenerator.KeyCode.UpArrow,
			BindPropertyGenerator.KeyCode.RightArrow,
			BindPropertyGenerator.KeyCode.DownArrow,

			BindPropertyGenerator.KeyCode.Print,

			BindPropertyGenerator.KeyCode.Insert,
			BindPropertyGenerator.KeyCode.Delete,

			BindPropertyGenerator.KeyCode.Help,

			BindPropertyGenerator.KeyCode.Alpha0,
			BindPropertyGenerator.KeyCode.Alpha1,
			BindPropertyGenerator.KeyCode.Alpha2,
			BindPropertyGenerator.KeyCode.Alpha3,
			BindPropertyGenerator.KeyCode.Alpha4,
			BindPropertyGenerator.KeyCode.Alpha5,
			BindPropertyGenerator.KeyCode.Alpha6,
			BindPropertyGenerator.KeyCode.Alpha7,
			BindPropertyGenerator.KeyCode.Alpha8,
			BindPropertyGenerator.KeyCode.Alpha9,

			BindPropertyGenerator.KeyCode.A,
			BindPropertyGenerator.KeyCode.B,
			BindPropertyGenerator.KeyCode.C,
			BindPropertyGenerator.KeyCode.D,
			BindPropertyGenerator.KeyCode.E,
			BindPropertyGenerator.KeyCode.F,
			BindPropertyGenerator.KeyCode.G,
			BindPropertyGenerator.KeyCode.H,
			BindPropertyGenerator.KeyCode.I,
			BindPropertyGenerator.KeyCode.J,
			BindPropertyGenerator.KeyCode.K,
			BindPropertyGenerator.KeyCode.L,
			BindPropertyGenerator.KeyCode.M,
			BindPropertyGenerator.KeyCode.N,
			BindPropertyGenerator.KeyCode.O,
			BindPropertyGenerator.KeyCode.P,
			BindPropertyGenerator.KeyCode.Q,
			BindPropertyGenerator.KeyCode.R,
			BindPropertyGenerator.KeyCode.S,
			BindPropertyGenerator.KeyCode.T,
			BindPropertyGenerator.KeyCode.U,
			BindPropertyGenerator.KeyCode.V,
			BindPropertyGenerator.KeyCode.W,
			BindPropertyGenerator.KeyCode.X,
			BindPropertyGenerator.KeyCode.Y,
			BindPropertyGenerator.KeyCode.Z,

			BindPropertyGenerator.KeyCode.LeftWindows,
			BindPropertyGenerator.KeyCode.RightWindows,

			BindPropertyGenerator.KeyCode.NumPad0,
			BindPropertyGenerator.KeyCode.NumPad1,
			BindPropertyGenerator.KeyCode.NumPad2,
			BindPropertyGenerator.KeyCode.NumPad3,
			BindPropertyGenerator.KeyCode.NumPad4,
			BindPropertyGenerator.KeyCode.NumPad5,
			BindPropertyGenerator.KeyCode.NumPad6,
			BindPropertyGenerator.KeyCode.NumPad7,
			BindPropertyGenerator.KeyCode.NumPad8,
			BindPropertyGenerator.KeyCode.NumPad9,
			BindPropertyGenerator.KeyCode.NumPadMultiply,
			BindPropertyGenerator.KeyCode.NumPadAdd,
			BindPropertyGenerator.KeyCode.NumPadEnter,
			BindPropertyGenerator.KeyCode.NumPadMinus,
			BindPropertyGenerator.KeyCode.NumPadPeriod,
			BindPropertyGenerator.KeyCode.NumPadDivide,

			BindPropertyGenerator.KeyCode.F1,
			BindPropertyGenerator.KeyCode.F2,
			BindPropertyGenerator.KeyCode.F3,
			BindPropertyGenerator.KeyCode.F4,
			BindPropertyGenerator.KeyCode.F5,
			BindPropertyGenerator.KeyCode.F6,
			BindPropertyGenerator.KeyCode.F7,
			BindPropertyGenerator.KeyCode.F8,
			BindPropertyGenerator.KeyCode.F9,
			BindPropertyGenerator.KeyCode.F10,
			BindPropertyGenerator.KeyCode.F11,
			BindPropertyGenerator.KeyCode.F12,
			BindPropertyGenerator.KeyCode.F13,
			BindPropertyGenerator.KeyCode.F14,
			BindPropertyGenerator.KeyCode.F15,

			BindPropertyGenerator.KeyCode.NumLock,
			BindPropertyGenerator.KeyCode.ScrollLock,

			BindPropertyGenerator.KeyCode.LeftShift,
			BindPropertyGenerator.KeyCode.RightShift,
			BindPropertyGenerator.KeyCode.LeftControl,
			BindPropertyGenerator.KeyCode.RightControl,
			BindPropertyGenerator.KeyCode.LeftAlt,
			BindPropertyGenerator.KeyCode.RightAlt,
		};
		/// <summary>
		/// Shifts each key code by 0x0067 into the INPUTID range. A key code of value 8 becomes
		/// INPUTID 0x006F, and GetInputNameString subtracts the same offset to get the key code
		/// back.
		/// </summary>
		static readonly SharpZalvabexIO.INPUTID[] keyCodes = Array.ConvertAll( keyCodeTable.ToArray(), x => (SharpZalvabexIO.INPUTID)(0x0067 + x) );

		/// <summary>
		/// Pad inputs scanned for both the Pad and Direct devices. Their order sets which one wins
		/// when several are held at once.
		/// </summary>
		static readonly SharpZalvabexIO.INPUTID[] padCodes = new SharpZalvabexIO.INPUTID[] {
			SharpZalvabexIO.INPUTID.DPAD_UP,
			SharpZalvabexIO.INPUTID.DPAD_DOWN,
			SharpZalvabexIO.INPUTID.DPAD_LEFT,
			SharpZalvabexIO.INPUTID.DPAD_RIGHT,
			SharpZalvabexIO.INPUTID.PAD_BUTTON7,
			SharpZalvabexIO.INPUTID.PAD_BUTTON6,
			SharpZalvabexIO.INPUTID.PAD_BUTTON8,
			SharpZalvabexIO.INPUTID.PAD_BUTTON9,
			SharpZalvabexIO.INPUTID.PAD_BUTTON4,
			SharpZalvabexIO.INPUTID.PAD_BUTTON5,
			SharpZalvabexIO.INPUTID.PAD_BUTTON0,
			SharpZalvabexIO.INPUTID.PAD_BUTTON1,
			SharpZalvabexIO.INPUTID.PAD_BUTTON2,
			SharpZalvabexIO.INPUTID.PAD_BUTTON3,
			SharpZalvabexIO.INPUTID.PAD_BUTTON10,
			SharpZalvabexIO.INPUTID.PAD_BUTTON11,
			SharpZalvabexIO.INPUTID.PAD_LEFT_THUMB_X,
			SharpZalvabexIO.INPUTID.PAD_LEFT_THUMB_Y,
			SharpZalvabexIO.INPUTID.PAD_RIGHT_THUMB_X,
			SharpZalvabexIO.INPUTID.PAD_RIGHT_THUMB_Y,
		};
		/// <summary>
		/// Maps each INPUTID to the name it is registered under in every InputDevice. It is static
		/// and built once, and the constructor builds it before InitializeKeyInput indexes it.
		/// </summary>
		static Dictionary<SharpZalvabexIO.INPUTID, string> registerNames = null;
		static void CreateRegisterNames()
		{
			if( registerNames != null )
			{
				return;
			}

			registerNames = new Dictionary<SharpZalvabexIO.INPUTID, string>();
			foreach( SharpZalvabexIO.INPUTID cd in keyCodes )
			{
				int id = (int)cd;
				// Names are the prefix plus the id as four lowercase hex digits, so id 0x006f
				// gives "Key_006f".
				string name = string.Format("Key_{0:x4}", id);
				if( registerNames.ContainsKey(cd) )
				{
					System.Console.WriteLine(string.Format("Warning:Duplicate Key Code:{0} {1} {2}", cd, name, registerNames[cd]));
				}
				// If a code appears twice, the warning is printed and the later name overwrites
				// the earlier one. The pad loop runs second, so a pad name would replace a key
				// name.
				registerNames[cd] = name;
			}

			foreach( SharpZalvabexIO.INPUTID cd in padCodes )
			{
				int id = (int)cd;
				string name = string.Format("Pad_{0:x4}", id);
				if( registerNames.ContainsKey(cd) )
				{
					System.Console.WriteLine(string.Format("Warning:Duplicate Pad Code:{0} {1} {2}", cd, name, registerNames[cd]));
				}
				registerNames[cd] = name;
			}
		}

		/// <summary>
		/// The binding row being captured, used to find the menu container to unlock once capture
		/// ends.
		/// </summary>
		MenuSubContainer selectedSubContainer;
		/// <summary>
		/// The item that opened the current yes/no dialog. The AwaitingDecision branch reads it to
		/// pick between restore and reset.
		/// </summary>
		Common.Rom.MenuSettings.MenuItem.ActionType askingAction;
		/// <summary>
		/// Copy of the bindings taken at setup. It is compared with the live bindings to tell
		/// whether anything was edited, and restored on cancel.
		/// </summary>
		InputBindings previousInputBindings;
		/// <summary>
		/// First CANCEL_BINDINGS item found by SearchCancelContainer. When it is null, Cancel skips
		/// the confirmation dialog.
		/// </summary>
		MenuSubContainer cancelContainer;
		bool isFinished;

		internal LayoutStateInputBinding( LayoutManager layoutManager )
			: base( layoutManager )
		{
			this.layoutManager = layoutManager;
			// CreateRegisterNames must run first, because InitializeKeyInput looks up every code
			// in registerNames.
			CreateRegisterNames();

			InitializeKeyInput();
		}

		/// <summary>
		/// Each time the state is initialized it starts in Select with the finished flag cleared.
		/// </summary>
		protected override void InitializeCallback()
		{
			ConfigureContentProperty();

			state = State.Select;
			isFinished = false;
		}

		void ReleaseController()
		{
			foreach( InputDevice id in controllers.Values )
			{
				id?.Release();
			}
			controllers.Clear();
		}

		/// <summary>
		/// Walks up the Parent chain from the given object and returns the first MenuContainer. It
		/// returns null when none is found or when the start is null.
		/// </summary>
		MenuContainer FindMenuContainer( AbstractRenderObject renderer )
		{
			while( renderer != null )
			{
				if( renderer is MenuContainer )
				{
					return (MenuContainer)renderer;
				}
				else
				{
					renderer = renderer.Parent;
				}
			}

			return null;
		}

		void InitializeKeyInput()
		{
			// Releases any earlier wrappers first, so calling this again does not leave old
			// devices behind.
			ReleaseController();

			// In preview mode, or without a layout manager, no devices are created. GetInput then
			// returns Fail because controllers is empty.
			if( layoutManager == null || LayoutDrawer.IsPreview )
			{
				return;
			}

			foreach( Device dev in Enum.GetValues(typeof(Device)) )
			{
				InputDevice keyController = new InputDevice(dev);
				SharpZalvabexIO.INPUTID[] codeTable = null;
				switch( dev )
				{
					case Device.Key:
						codeTable = keyCodes;
						break;

					case Device.Pad:
						codeTable = padCodes;
						break;

					case Device.Direct:
						// Direct registers the same pad codes as Pad. Each InputDevice has its own
						// backend, so the same names do not collide.
						codeTable = padCodes;
						break;
				}
				if( codeTable != null )
				{
					foreach( SharpZalvabexIO.INPUTID cd in codeTable )
					{
						string api = registerNames[cd];
						try
						{
							// Every code is registered with device id 0 and threshold 1.0.
							keyController.addInput(api, 0, cd, 1.0f);
						}
						catch
						{
							// すでに登録済みの場合は例外になるだけなので捨てる
						}
					}
				}
				controllers[dev] = keyController;
			}

			UpdateGameContent();

			// Cloned so that edits made on this screen do not reach the saved copy.
			previousInputBindings = GameMain.data?.system?.inputBindings?.Clone();

			SearchCancelContainer();
		}

		/// <summary>
		/// Only the direct children of the first menu container are searched, and the first
		/// CANCEL_BINDINGS item wins.
		/// </summary>
		void SearchCancelContainer()
		{
			if( LayoutDrawer.MenuContainersCount > 0 )
			{
				foreach( AbstractRenderObject renderer in LayoutDrawer.menuContainers[0].Children )
				{
					MenuSubContainer subContainer = renderer as MenuSubContainer;
					if( subContainer?.MenuItem?.actionTypes == Common.Rom.MenuSettings.MenuItem.ActionType.CANCEL_BINDINGS )
					{
						cancelContainer = subContainer;
						break;
					}
				}
			}
		}

		/// <summary>
		/// True as soon as any code in the table is held on that device, checked in table order.
		/// </summary>
		bool IsAnyPressed(InputDevice controller, SharpZalvabexIO.INPUTID[] codes)
		{
			foreach( SharpZalvabexIO.INPUTID cd in codes )
			{
				if( controller.isHold(registerNames[cd]) )
				{
					return true;
				}
			}

			return false;
		}

		bool IsAnyKeyPressed()
		{
			if( IsAnyPressed(controllers[Device.Key], keyCodes) )
			{
				return true;
			}

			return false;
		}
		/// <summary>
		/// Either pad backend counts, so a controller seen by only one of them still registers.
		/// </summary>
		bool IsAnyPadPressed()
		{
			if( IsAnyPressed(controllers[Device.Pad], padCodes) )
			{
				return true;
			}
			if( IsAnyPressed(controllers[Device.Direct], padCodes) )
			{
				return true;
			}

			return false;
		}

		bool IsAnyInputActive()
		{
			if( IsAnyKeyPressed() )
			{
				return true;
			}
			if( IsAnyPadPressed() )
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// None means nothing was held yet, so capture keeps waiting. Fail means capture cannot run
		/// and the screen goes back to Select. Added means an input was taken.
		/// </summary>
		enum InputResult
		{
			None = -1,
			Fail = 0,
			Added = 1,
		}
		InputResult GetInput()
		{
			// Takes the first held code in table order and converts it to a binding name, passing
			// its current value so a stick's direction can be chosen. It writes the name only when
			// it differs from the saved one. It reports Added either way, so pressing the input
			// that is already bound still ends capture.
			InputResult scanInput( InputDevice controller, SharpZalvabexIO.INPUTID[] codes )
			{
				foreach( SharpZalvabexIO.INPUTID cd in codes )
				{
					string api = registerNames[cd];
					if( controller.isHold(api) )
					{
						string inputName = GetInputNameString(cd, controller.getValue(api));
						string savedInputName = GameMain.data?.system?.inputBindings?.GetInputName(contentInfo.category, contentInfo.device, contentKeyIndex, contentIndex);
						if( inputName != savedInputName )
						{
							GameMain.data?.system?.inputBindings?.SetInputNameWithSwap( contentInfo.category, contentInfo.device, contentKeyIndex, contentIndex, inputName );
						}

						return InputResult.Added;
					}
				}

				return InputResult.None;
			}

			if( contentInfo == null )
			{
				return InputResult.Fail;
			}
			// controllers is empty when InitializeKeyInput returned early, and indexing it below
			// would then fail.
			if( controllers.Count <= 0 )
			{
				return InputResult.Fail;
			}

			InputResult inputResult = InputResult.None;
			if( contentInfo.device == InputBindings.Device.Key )
			{
				inputResult = scanInput( controllers[Device.Key], keyCodes );
			}
			else
			if( contentInfo.device == InputBindings.Device.Pad )
			{
				inputResult = scanInput( controllers[Device.Pad], padCodes );
				// The Direct backend is only scanned when the other pad backend had nothing held.
				if( inputResult == InputResult.None )
				{
					inputResult = scanInput( controllers[Device.Direct], padCodes );
				}
			}

			return inputResult;
		}

		/// <summary>
		/// Turns an INPUTID into the string stored in the bindings. IDs in the shifted keyboard
		/// range become KeyCode names. A stick axis becomes its PLUS or MINUS name depending on the
		/// sign of val. Other pad codes go through padCodeTable, and anything left over becomes
		/// four uppercase hex digits.
		/// </summary>
		string GetInputNameString(SharpZalvabexIO.INPUTID id, float val = 0.0f)
		{
			if( 0x0067 <= (int)id && (int)id <= 0x0166 )
			{
				id = (SharpZalvabexIO.INPUTID)((int)id - 0x0067);
				BindPropertyGenerator.KeyCode keyCode = (BindPropertyGenerator.KeyCode)id;
				// An unknown value is still returned as its number text through ToString. The
				// warning is only logged.
				if( !Enum.IsDefined( typeof(BindPropertyGenerator.KeyCode), keyCode ) )
				{
					System.Console.WriteLine( "WARNING:undefined enum." + id.ToString() );
				}

				return keyCode.ToString();
			}

			// Zero counts as plus, so a stick axis read at exactly 0.0 maps to its PLUS name. With
			// PAD_LEFT_THUMB_X and val -0.8 the result is PAD_LEFT_THUMB_X_MINUS.
			bool isPlus = (val >= 0.0f);
			BindProperty.InputIds inputId = BindProperty.InputIds.NONE;
			if( id == SharpZalvabexIO.INPUTID.PAD_LEFT_THUMB_X )
			{
				if( isPlus )
				{
					inputId = BindProperty.InputIds.PAD_LEFT_THUMB_X_PLUS;
				}
				else
				{
					inputId = BindProperty.InputIds.PAD_LEFT_THUMB_X_MINUS;
				}
			}
			else
			if( id == SharpZalvabexIO.INPUTID.PAD_LEFT_THUMB_Y )
			{
				if( isPlus )
				{
					inputId = BindProperty.InputIds.PAD_LEFT_THUMB_Y_PLUS;
				}
				else
				{
					inputId = BindProperty.InputIds.PAD_LEFT_THUMB_Y_MINUS;
				}
			}
			else
			if( id == SharpZalvabexIO.INPUTID.PAD_RIGHT_THUMB_X )
			{
				if( isPlus )
				{
					inputId = BindProperty.InputIds.PAD_RIGHT_THUMB_X_PLUS;
				}
				else
				{
					inputId = BindProperty.InputIds.PAD_RIGHT_THUMB_X_MINUS;
				}
			}
			else
			if( id == SharpZalvabexIO.INPUTID.PAD_RIGHT_THUMB_Y )
			{
				if( isPlus )
				{
					inputId = BindProperty.InputIds.PAD_RIGHT_THUMB_Y_PLUS;
				}
				else
				{
					inputId = BindProperty.InputIds.PAD_RIGHT_THUMB_Y_MINUS;
				}
			}
			else
			{
				if( padCodeTable.TryGetValue(id, out BindProperty.InputIds fixedId) )
				{
					inputId = fixedId;
				}
			}
			if( inputId != BindProperty.InputIds.NONE )
			{
				return inputId.ToString();
			}

			return string.Format("{0:X4}", id);
		}

		/// <summary>
		/// Translates SharpZalvabexIO pad ids to BindProperty names for the fallback lookup in
		/// GetInputNameString.
		/// </summary>
		static readonly Dictionary<SharpZalvabexIO.INPUTID, BindProperty.InputIds> padCodeTable = new Dictionary<SharpZalvabexIO.INPUTID, BindProperty.InputIds>() {
			{ SharpZalvabexIO.INPUTID.DPAD_UP, BindProperty.InputIds.DPAD_UP },
			{ SharpZalvabexIO.INPUTID.DPAD_DOWN, BindProperty.InputIds.DPAD_DOWN },
			{ SharpZalvabexIO.INPUTID.DPAD_LEFT, BindProperty.InputIds.DPAD_LEFT },
			{ SharpZalvabexIO.INPUTID.DPAD_RIGHT, BindProperty.InputIds.DPAD_RIGHT },
			{ SharpZalvabexIO.INPUTID.PAD_BUTTON7, BindProperty.InputIds.PAD_BUTTON7 },
			{ SharpZalvabexIO.INPUTID.PAD_BUTTON6, BindProperty.InputIds.PAD_BUTTON6 },
			{ SharpZalvabexIO.INPUTID.PAD_BUTTON8, BindProperty.InputIds.PAD_BUTTON8 },
			{ SharpZalvabexIO.INPUTID.PAD_BUTTON9, BindProperty.InputIds.PAD_BUTTON9 },
			{ SharpZalvabexIO.INPUTID.PAD_BUTTON4, BindProperty.InputIds.PAD_BUTTON4 },
			{ SharpZalvabexIO.INPUTID.PAD_BUTTON5, BindProperty.InputIds.PAD_BUTTON5 },
			{ SharpZalvabexIO.INPUTID.PAD_BUTTON0, BindProperty.InputIds.PAD_BUTTON0 },
			{ SharpZalvabexIO.INPUTID.PAD_BUTTON1, BindProperty.InputIds.PAD_BUTTON1 },
			{ SharpZalvabexIO.INPUTID.PAD_BUTTON2, BindProperty.InputIds.PAD_BUTTON2 },
			{ SharpZalvabexIO.INPUTID.PAD_BUTTON3, BindProperty.InputIds.PAD_BUTTON3 },
			{ SharpZalvabexIO.INPUTID.PAD_BUTTON10, BindProperty.InputIds.PAD_BUTTON10 },
			{ SharpZalvabexIO.INPUTID.PAD_BUTTON11, BindProperty.InputIds.PAD_BUTTON11 },
			{ SharpZalvabexIO.INPUTID.PAD_LEFT_THUMB_X, BindProperty.InputIds.PAD_LEFT_THUMB_X },
			{ SharpZalvabexIO.INPUTID.PAD_LEFT_THUMB_Y, BindProperty.InputIds.PAD_LEFT_THUMB_Y },
			{ SharpZalvabexIO.INPUTID.PAD_RIGHT_THUMB_X, BindProperty.InputIds.PAD_RIGHT_THUMB_X },
			{ SharpZalvabexIO.INPUTID.PAD_RIGHT_THUMB_Y, BindProperty.InputIds.PAD_RIGHT_THUMB_Y },

			{ SharpZalvabexIO.INPUTID.PAD_LEFT_THUMB_X_PLUS, BindProperty.InputIds.PAD_LEFT_THUMB_X_PLUS },
			{ SharpZalvabexIO.INPUTID.PAD_LEFT_THUMB_X_MINUS, BindProperty.InputIds.PAD_LEFT_THUMB_X_MINUS },
			{ SharpZalvabexIO.INPUTID.PAD_LEFT_THUMB_Y_PLUS, BindProperty.InputIds.PAD_LEFT_THUMB_Y_PLUS },
			{ SharpZalvabexIO.INPUTID.PAD_LEFT_THUMB_Y_MINUS, BindProperty.InputIds.PAD_LEFT_THUMB_Y_MINUS },
			{ SharpZalvabexIO.INPUTID.PAD_RIGHT_THUMB_X_PLUS, BindProperty.InputIds.PAD_RIGHT_THUMB_X_PLUS },
			{ SharpZalvabexIO.INPUTID.PAD_RIGHT_THUMB_X_MINUS, BindProperty.InputIds.PAD_RIGHT_THUMB_X_MINUS },
			{ SharpZalvabexIO.INPUTID.PAD_RIGHT_THUMB_Y_PLUS, BindProperty.InputIds.PAD_RIGHT_THUMB_Y_PLUS },
			{ SharpZalvabexIO.INPUTID.PAD_RIGHT_THUMB_Y_MINUS, BindProperty.InputIds.PAD_RIGHT_THUMB_Y_MINUS },
		};

		/// <summary>
		/// On the binding-remove trigger, clears the binding of the selected BIND_INPUTS row. The
		/// row's device must have an input held at that moment. attrs[1] is the key index and
		/// attrs[0] the slot, the same pair Decide uses for capture.
		/// </summary>
		void DeleteBinding()
		{
			if( Input.KeyTest( Input.StateType.TRIGGER, Input.KeyStates.BINDING_REMOVE, Input.GameState.MENU ) )
			{
				MenuSubContainer subContainer = LayoutDrawer.GetSelectedSubContainer( 0 );
				if( subContainer != null )
				{
					Common.Rom.MenuSettings.MenuItem.ActionType actionType = subContainer.MenuItem?.actionTypes ?? 0;
					if( actionType == Common.Rom.MenuSettings.MenuItem.ActionType.BIND_INPUTS )
					{
						contentInfo = GetContentInfo(subContainer);
						Common.Rom.GameContentParser.CachedResult.Content content = contentInfo.content;
						if( content != null )
						{
							if( (contentInfo.device == InputBindings.Device.Key && IsAnyKeyPressed()) ||
								(contentInfo.device == InputBindings.Device.Pad && IsAnyPadPressed())
							)
							{
								int number = content.attrs[1];
								int slot = content.attrs[0];
								string name = GameMain.data?.system?.inputBindings?.GetInputName(contentInfo.category, contentInfo.device, number, slot);
								// Clears only when a name is stored, so the display is refreshed
								// only when something changed.
								if( name != null )
								{
									GameMain.data?.system?.inputBindings?.SetInputName( contentInfo.category, contentInfo.device, number, slot, null );

									UpdateGameContent();
								}
							}
						}
					}
				}
			}
		}

		public override bool Select()
		{
			float deltaTime = GameMain.getElapsedTime();
			// Every device is updated before the state check, so the hold tests below see this
			// frame's input.
			foreach( InputDevice keyController in controllers.Values )
			{
				keyController.update( deltaTime );
			}

			switch( state )
			{
				case State.None:
				case State.Select:
				{
					if( false == base.Select() )
					{
						return false;
					}

					// Removal is checked only after base.Select has handled the frame without
					// returning false.
					DeleteBinding();
					break;
				}
				// Waits until the decide input used to start capture is let go. Without this wait,
				// the held decide key would be bound at once.
				case State.WaitForNoInput:
					if( false == IsAnyInputActive() )
					{
						state = State.WaitKeyInput;
					}
					break;
				case State.WaitKeyInput:
					InputResult result = GetInput();
					if( result == InputResult.Fail )
					{
						// Fail can leave the menu locked and the message open, so both are undone
						// here before going back to Select.
						MenuContainer menuContainer = FindMenuContainer(selectedSubContainer);
						menuContainer?.ClearRenderFlag(AbstractRenderObject.RenderObjectFlags.InputLocked);

						CloseAwaitingMessage();

						state = State.Select;
					}
					else
					if( result == InputResult.Added )
					{
						UpdateGameContent();
						CloseAwaitingMessage();

						state = State.WaitForNoInput2;
					}
					break;
				// Waits for the newly bound input to be released before unlocking the menu, so it
				// does not also act on the menu.
				case State.WaitForNoInput2:
					if( false == IsAnyInputActive() )
					{
						state = State.Select;

						MenuContainer menuContainer = FindMenuContainer(selectedSubContainer);
						menuContainer?.ClearRenderFlag(AbstractRenderObject.RenderObjectFlags.InputLocked);
					}
					break;
				case State.AwaitingDecision:
					// DecisionCancel stays -1 until the dialog answers, and 1 means yes. The state
					// returns to Select once an answer arrives.
					if( layoutManager.SelectProp.DecisionCancel != -1 )
					{
						state = State.Select;
						bool affirmative = (layoutManager.SelectProp.DecisionCancel == 1);
						switch( askingAction )
						{
							case Common.Rom.MenuSettings.MenuItem.ActionType.CANCEL_BINDINGS:
								if( affirmative )
								{
									if( GameMain.data?.system != null && GameMain.data.system.inputBindings != previousInputBindings )
									{
										// Puts back the copy taken at setup, which drops every
										// edit made on this screen.
										GameMain.data.system.inputBindings = previousInputBindings;
									}

									CancelRequest();
								}
								break;

							case Common.Rom.MenuSettings.MenuItem.ActionType.DEFAULT_BINDINGS:
								if(affirmative)
								{
									if( GameMain.data?.system != null )
									{
										// Empties the current bindings before InputCore reloads
										// the system defaults into them.
										GameMain.data.system.inputBindings.Clear();
									}
									InputCore.LoadSystemInputBindings(GameMain);

									UpdateGameContent();
								}
								break;
						}
					}
					break;
			}

			// Returns false once FinishRequest has run, so the caller can stop driving this state.
			return false == isFinished;
		}

		ContentInfo contentInfo;
		/// <summary>
		/// Records which binding row a sub-container belongs to. The -1 casts mark category and
		/// device as unset when no matching content is found.
		/// </summary>
		class ContentInfo
		{
			public Common.Rom.GameContentParser.CachedResult.Content content;
			public InputBindings.Category category = (InputBindings.Category)(-1);
			public InputBindings.Device device = (InputBindings.Device)(-1);
		}
		/// <summary>
		/// Tries four content types in order, and the first found fixes the category and device.
		/// PARENT_ATTACK_CAPTION gives KEYBOARD and Key, PARENT_ATTACK_PAD_CAPTION gives KEYBOARD
		/// and Pad, SYSTEM_BINDINGS_CAPTION gives SYSTEM and Key, and SYSTEM_BINDINGS_PAD_CAPTION
		/// gives SYSTEM and Pad. If none matches, content stays null and callers skip the row.
		/// </summary>
		ContentInfo GetContentInfo(MenuSubContainer subContainer)
		{
			ContentInfo result = new ContentInfo();

			result.content = LayoutDrawer.SearchSpecialTextContent(subContainer, Common.Rom.GameContentParser.ContentType.PARENT_ATTACK_CAPTION);
			if( result.content != null )
			{
				result.category = InputBindings.Category.KEYBOARD;
				result.device = InputBindings.Device.Key;
			}
			else
			{
				result.content = LayoutDrawer.SearchSpecialTextContent(subContainer, Common.Rom.GameContentParser.ContentType.PARENT_ATTACK_PAD_CAPTION);
				if( result.content != null )
				{
					result.category = InputBindings.Category.KEYBOARD;
					result.device = InputBindings.Device.Pad;
				}
				else
				{
					result.content = LayoutDrawer.SearchSpecialTextContent(subContainer, Common.Rom.GameContentParser.ContentType.SYSTEM_BINDINGS_CAPTION);
					if( result.content != null )
					{
						result.category = InputBindings.Category.SYSTEM;
						result.device = InputBindings.Device.Key;
					}
					else
					{
						result.content = LayoutDrawer.SearchSpecialTextContent(subContainer, Common.Rom.GameContentParser.ContentType.SYSTEM_BINDINGS_PAD_CAPTION);
						if( result.content != null )
						{
							result.category = InputBindings.Category.SYSTEM;
							result.device = InputBindings.Device.Pad;
						}
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Key index and slot of the binding being captured, taken from attrs[1] and attrs[0].
		/// GetInput reads them.
		/// </summary>
		int contentKeyIndex = -1;
		int contentIndex = -1;
		public override bool Decide()
		{
			if( false == base.Decide() )
			{
				return false;
			}

			switch( state )
			{
				case State.Select:
					MenuSubContainer subContainer = LayoutDrawer.GetSelectedSubContainer(0);
					if( subContainer != null )
					{
						Common.Rom.MenuSettings.MenuItem.ActionType actionType = subContainer.MenuItem?.actionTypes ?? 0;
						if( actionType == Common.Rom.MenuSettings.MenuItem.ActionType.CANCEL_BINDINGS ||
							actionType == Common.Rom.MenuSettings.MenuItem.ActionType.DEFAULT_BINDINGS )
						{
							if( actionType == Common.Rom.MenuSettings.MenuItem.ActionType.CANCEL_BINDINGS )
							{
								if( previousInputBindings == GameMain.data?.system?.inputBindings )
								{
									// 編集していなければ
									CancelRequest();
									break;
								}
							}
							// -1 marks the dialog as unanswered until the AwaitingDecision branch
							// sees a reply.
							layoutManager.SelectProp.DecisionCancel = -1;
							askingAction = actionType;

							if( base.OpenSelectLayout() )
							{
								state = State.AwaitingDecision;
							}
						}
						else
						if( actionType == Common.Rom.MenuSettings.MenuItem.ActionType.CLOSE_WINDOW )
						{
							// The cross-save flag and Input are reset only when the bindings were
							// edited, so the new bindings take effect.
							if( previousInputBindings != GameMain.data?.system?.inputBindings )
							{
								if( GameMain.data?.system != null )
								{
									GameMain.data.system.crossSaveIsDirty = true;
								}
								Input.Initialize( GameMain, false );
							}

							FinishRequest();
						}
						else
						if( actionType == Common.Rom.MenuSettings.MenuItem.ActionType.BIND_INPUTS )
						{
							contentInfo = GetContentInfo(subContainer);
							Common.Rom.GameContentParser.CachedResult.Content content = contentInfo.content;
							if( content != null )
							{
								// Capture starts only while an input of the row's device is held,
								// which is normally the decide press itself. WaitForNoInput then
								// waits for that press to end.
								if( (contentInfo.device == InputBindings.Device.Key && IsAnyKeyPressed()) ||
									(contentInfo.device == InputBindings.Device.Pad && IsAnyPadPressed())
								)
								{
									selectedSubContainer = subContainer;
									contentKeyIndex = content.attrs[1];
									contentIndex = content.attrs[0];

									MenuContainer menuContainer = FindMenuContainer(subContainer);
									menuContainer?.SetRenderFlag(AbstractRenderObject.RenderObjectFlags.InputLocked);

									OpenAwaitingMessage();
									state = State.WaitForNoInput;
								}
							}
						}
					}
					break;

				// A decide arriving while waiting for a key puts the state back to Select.
				case State.WaitKeyInput:
					state = State.Select;
					break;
			}
			return !isFinished;
		}

		/// <summary>
		/// Opens the next layout as a message window, marks it to release itself, and shows,
		/// initializes and updates it once. It returns false when the layout could not be opened.
		/// </summary>
		bool OpenAwaitingMessage()
		{
			if( layoutManager.OpenSelectLayout(false) )
			{
				layoutManager.NextlayoutManager.AutoRelease = true;
				layoutManager.NextlayoutManager.Show();
				layoutManager.NextlayoutManager.InitializeLayoutState();
				layoutManager.NextlayoutManager.Update();

				return true;
			}

			return false;
		}

		/// <summary>
		/// Releases the message window if one is open and clears the reference, so calling this
		/// twice is harmless.
		/// </summary>
		void CloseAwaitingMessage()
		{
			if( layoutManager.NextlayoutManager != null )
			{
				layoutManager.NextlayoutManager.Release();
				layoutManager.NextlayoutManager = null;
			}
		}

		void ReleaseAwaitingMessageLayout()
		{
		}

		/// <summary>
		/// BackToPrevious runs only on the first call, guarded by isFinished. The devices are
		/// released and the state is set to Finish either way.
		/// </summary>
		void FinishRequest()
		{
			if( false == isFinished )
			{
				BackToPrevious();
			}

			ReleaseController();
			ReleaseAwaitingMessageLayout();
			isFinished = true;
			state = State.Finish;
		}

		/// <summary>
		/// base.Cancel runs before FinishRequest, and the cancel sound plays after it.
		/// </summary>
		void CancelRequest()
		{
			// Cancelで戻る際はキャンセル音を鳴らす。
			base.Cancel();
			FinishRequest();
			Audio.PlaySound(GameMain.se.cancel, 0, 1, 1, Audio.SoundType.Normal);
		}

		/// <summary>
		/// Only handled in Select or Finish, and returns false in the capture and dialog states. If
		/// bindings were edited and a cancel item exists, the cancel item is selected and the
		/// confirmation dialog opens. Otherwise the setup copy is restored and the screen goes back
		/// with the cancel sound.
		/// </summary>
		public override bool Cancel()
		{
			if( state == State.Select || state == State.Finish )
			{
				if( false == base.Cancel() )
				{
					return false;
				}

				bool canceled = false;

				if( previousInputBindings != GameMain.data?.system?.inputBindings )
				{
					if( cancelContainer != null )
					{
						layoutManager.SelectProp.DecisionCancel = -1;
						askingAction = Common.Rom.MenuSettings.MenuItem.ActionType.CANCEL_BINDINGS;

						// The cancel item is selected so that the AwaitingDecision branch acts on
						// CANCEL_BINDINGS.
						FindMenuContainer(cancelContainer)?.SelectSubContainer(cancelContainer);

						if( base.OpenSelectLayout() )
						{
							state = State.AwaitingDecision;

							canceled = true;
						}
					}
				}
				if( false == canceled )
				{
					if( GameMain.data?.system != null )
					{
						GameMain.data.system.inputBindings = previousInputBindings;
					}
					BackToPrevious();
					Audio.PlaySound(GameMain.se.cancel, 0, 1, 1, Audio.SoundType.Normal);
				}
				return true;
			}

			return false;
		}

		protected override void UpdateGameContentCallBack()
		{
		}

		protected override void ConfigureContentPropertyCallBack()
		{
			LayoutDrawer.ConfigureContentProperty(-1);
		}

		/// <summary>
		/// Adds the four binding actions this screen handles to the base list.
		/// </summary>
		public override IEnumerable<Common.Rom.MenuSettings.MenuItem.ActionType> GetAvailableLayoutActions()
		{
			return GetAvailableLayoutActions(true, true).Concat( new List<Common.Rom.MenuSettings.MenuItem.ActionType>() {
				Common.Rom.MenuSettings.MenuItem.ActionType.BIND_INPUTS,
				Common.Rom.MenuSettings.MenuItem.ActionType.CANCEL_BINDINGS,
				Common.Rom.MenuSettings.MenuItem.ActionType.CLOSE_WINDOW,
				Common.Rom.MenuSettings.MenuItem.ActionType.DEFAULT_BINDINGS,
			} );
		}
	}
}
