/*
 * Builds the context-menu entries for one configuration-tree node type and carries out the actions
 * those entries call. The constructor keeps the node type and a caller-owned list, and
 * AddMenuItem, AddCopyPasteItems and AddAssessmentItems append items to that list. Each action
 * takes the selected nodes as a NodeConfig array and returns early when the array is empty. It
 * then edits the tree directly, asks for values through InputDialog first, or opens a form or file
 * dialog. The inherited nodeType picks branches in deletion, assessment and date setting, and
 * several actions cast every selected node to one concrete type.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using Aladdin.HASP.Envelope;
using BDConfigTepl;
using Logging;
using ReaderTepl;
using TypeNodeConfig = BDConfigTepl.NodeConfig.TypeNodeConfig;

[EnvelopeMethodProtectionAttributes(Protect = true)]
internal sealed class NodeContextMenu : NodeTypeBase
{
	/// <summary>
	/// The caller's list, held by reference: items appended here show up in the caller's menu, and
	/// this class only ever adds to it.
	/// </summary>
	private readonly IList<ConfigNodeBase> menuItems;

	/// <summary>
	/// Keeps the node type through the base class and stores the list without copying it. A null
	/// list throws at once rather than failing later in an Add call.
	/// </summary>
	public NodeContextMenu(TypeNodeConfig type, IList<ConfigNodeBase> actionsList)
		: base(type)
	{
		if (actionsList == null)
		{
			throw new ArgumentNullException("actionsList");
		}
		menuItems = actionsList;
	}

	/// <summary>
	/// A null array throws ArgumentNullException, so every action that starts with this check
	/// rejects a null selection instead of treating it as empty; a zero-length array returns true.
	/// </summary>
	private bool IsEmpty(NodeConfig[] nodes)
	{
		if (nodes == null)
		{
			throw new ArgumentNullException("nоды");
		}
		return nodes.Length == 0;
	}

	/// <summary>
	/// Detaches the selected nodes from their parents, then, for device-related node types, may ask
	/// two follow-up questions: whether to remove the devices found under the selection, and then
	/// whether to remove the configurations those removals left empty.
	/// </summary>
	public void DeleteSelectedNodes(NodeConfig[] nodes)
	{
		if (IsEmpty(nodes))
		{
			return;
		}
		HashSet<DeviceNode> devicesToRemove = null;
		// Only these four node types collect devices. For any other type devicesToRemove stays
		// null, so the method ends after the plain removal below.
		switch (nodeType)
		{
		case TypeNodeConfig.DeviceNode:
		case TypeNodeConfig.VirtualDevices:
		case TypeNodeConfig.VDevNode:
		case TypeNodeConfig.Metrology:
			devicesToRemove = new HashSet<DeviceNode>();
			// The HashSet keeps a device reached from two overlapping selected nodes only once, so
			// it is named and removed once.
			foreach (NodeConfig node in nodes)
			{
				Utils.Navigator.ReqursiveLoop(node, delegate(NodeConfig r)
				{
					if (r is DeviceNode)
					{
						devicesToRemove.Add(r as DeviceNode);
					}
				});
			}
			break;
		}
		foreach (NodeConfig nodeConfig in nodes)
		{
			// A node with no parent, such as a root, cannot be detached and is skipped.
			if (nodeConfig.ParentNode == null)
			{
				continue;
			}
			NodeConfig parentNode = nodeConfig.ParentNode;
			parentNode.RemovNodeBase(nodeConfig);
			// In LIGHT view a Connects parent left with no children is removed completely rather
			// than kept as an empty group.
			if (NodeActionFactory.ViewMode == AppMode.LIGHT && parentNode.typ == TypeNodeConfig.Connects && parentNode.ChildCount <= 0)
			{
				parentNode.RemoveFull();
			}
		}
		if (devicesToRemove == null || devicesToRemove.Count <= 0)
		{
			return;
		}
		HashSet<ConnectConfigNode> parentConfigs = new HashSet<ConnectConfigNode>();
		List<DeviceNode> devices = new List<DeviceNode>();
		foreach (DeviceNode device in devicesToRemove)
		{
			bool isInUse = false;
			Utils.Navigator.ReqursiveLoop(device, delegate(NodeConfig r)
			{
				Utils.Navigator.FindBDNode(r);
				return false;
			});
			if (!isInUse)
			{
				devices.Add(device);
				// The set records each kept device's configuration only once, so each
				// configuration is checked for emptiness once below.
				parentConfigs.Add(device.ParentConfigNode);
			}
		}
		StringBuilder stringBuilder = new StringBuilder();
		// Lists at most 40 quoted names. For example, 45 devices give 40 names followed by a new
		// line and "..."; the trailing space is trimmed below only when the loop ended on a name.
		for (int j = 0; j < devices.Count; j++)
		{
			if (j >= 40)
			{
				stringBuilder.Append("\r\n...");
				break;
			}
			stringBuilder.AppendFormat("'{0}' ", devices[j].DisplayName);
		}
		// With no devices to name, no question is asked and nothing more is removed.
		if (stringBuilder.Length <= 0)
		{
			return;
		}
		if (stringBuilder[stringBuilder.Length - 1] == ' ')
		{
			stringBuilder.Remove(stringBuilder.Length - 1, 1);
		}
		stringBuilder.Insert(0, "Удалить устройства: \r\n");
		// Declining stops before any device is removed, and the question about empty
		// configurations is then never asked.
		if (!PlatformTools.ext.GuiHelper.ShowDialogQuery(stringBuilder.ToString(), false))
		{
			return;
		}
		foreach (DeviceNode device in devices)
		{
			device.ParentNode.RemovNodeBase(device);
		}
		// Checked only after the devices are detached, so a configuration whose devices were all
		// deleted now has ChildCount 0.
		List<ConnectConfigNode> emptyConfigs = new List<ConnectConfigNode>();
		foreach (ConnectConfigNode config in parentConfigs)
		{
			if (config.ChildCount <= 0)
			{
				emptyConfigs.Add(config);
			}
		}
		stringBuilder.Clear();
		// Same 40-name cap and ellipsis as the device list above.
		for (int k = 0; k < emptyConfigs.Count; k++)
		{
			if (k >= 40)
			{
				stringBuilder.Append("\r\n...");
				break;
			}
			stringBuilder.AppendFormat("'{0}' ", emptyConfigs[k].DisplayName);
		}
		if (stringBuilder.Length <= 0)
		{
			return;
		}
		if (stringBuilder[stringBuilder.Length - 1] == ' ')
		{
			stringBuilder.Remove(stringBuilder.Length - 1, 1);
		}
		stringBuilder.Insert(0, "Удалить пустые конфигурации: \r\n");
		// A second, separate confirmation: the devices are already removed even if this one is
		// declined.
		if (!PlatformTools.ext.GuiHelper.ShowDialogQuery(stringBuilder.ToString(), false))
		{
			return;
		}
		foreach (ConnectConfigNode config in emptyConfigs)
		{
			config.ParentNode.RemovNodeBase(config);
		}
	}

	/// <summary>
	/// Shared by the connection actions. The dialog fields come in label/value pairs. When type is
	/// null, a connection-type list from the first node's dictionaries is added. The results are
	/// read by position: 0 is the connection name, 1 the configuration name and 2 the chosen
	/// ConnectType.
	/// </summary>
	private void AddConnection(NodeConfig[] nodes, ConnectType.enTypeConnect? type)
	{
		if (IsEmpty(nodes))
		{
			return;
		}
		List<object> fields = new List<object>();
		fields.Add("Наименование");
		fields.Add("");
		fields.Add("Тип");
		fields.Add("");
		if (!type.HasValue)
		{
			fields.Add("Тип пункта учета");
			BDConfigTepl.Dictionary.DictionariesNode dictionariesNode = Utils.Navigator.FindDictonarys(nodes[0]);
			fields.Add(dictionariesNode.TypesConnect.ChildNod);
		}
		object[] result = InputDialog.Show("Новое подключение", fields.ToArray());
		if (result == null)
		{
			return;
		}
		if (!type.HasValue)
		{
			type = (result[2] as ConnectType).TypeConnect;
		}
		List<ConnectsNode> groups = new List<ConnectsNode>();
		// The first node decides the branch. If it is an assessment Node, every node is cast to
		// Node; otherwise every node is cast to ConnectsNode, so a mixed selection throws an
		// InvalidCastException.
		if (nodes[0] is BDConfigTepl.Assessment.Node)
		{
			foreach (BDConfigTepl.Assessment.Node node in nodes)
			{
				if (node.Connects == null)
				{
					// A place with no connection group gets one first, so it can receive the new
					// connection.
					node.AddConnectionGroup(true);
				}
				groups.Add(node.Connects);
			}
		}
		else
		{
			foreach (ConnectsNode node in nodes)
			{
				groups.Add(node);
			}
		}
		string name = (string)result[0];
		string configName = (string)result[1];
		ConnectType.enTypeConnect connectType = type.Value;
		foreach (ConnectsNode group in groups)
		{
			// A group that returns null for this connection type is skipped and gets neither a
			// name nor a configuration.
			ConnectNode connectNode = group.NewConnection(connectType);
			if (connectNode == null)
			{
				continue;
			}
			if (!string.IsNullOrEmpty(name))
			{
				connectNode.Name = name;
			}
			// An empty configuration name means the connection is created and named, but no
			// configuration is added under it.
			if (string.IsNullOrEmpty(configName))
			{
				continue;
			}
			ConnectConfigNode connectConfigNode = connectNode.NewCongiguration();
			if (connectConfigNode != null)
			{
				connectConfigNode.Name = configName;
			}
		}
	}

	/// <summary>
	/// Paste is offered only when the stored configuration's type equals this menu's node type,
	/// with Devices matched as DeviceNode. Copy is always added. For example, stored Devices and a
	/// DeviceNode menu give both items, with paste marked modified and copy not.
	/// </summary>
	public void AddCopyPasteItems()
	{
		ConfigStore pasteItem = null;
		if (ConfigStore.GetConfig() != null)
		{
			TypeNodeConfig typeNodeConfig = ConfigStore.GetConfig().typ;
			if (typeNodeConfig == TypeNodeConfig.Devices)
			{
				typeNodeConfig = TypeNodeConfig.DeviceNode;
			}
			if (nodeType == typeNodeConfig)
			{
				pasteItem = new ConfigStore(false);
				pasteItem.SetModified(true);
			}
		}
		ConfigStore copyItem = new ConfigStore(true);
		copyItem.SetModified(pasteItem == null);
		menuItems.Add(copyItem);
		if (pasteItem != null)
		{
			menuItems.Add(pasteItem);
		}
	}

	/// <summary>
	/// Clears stored readings and queues fresh reads for the resource parameters under the
	/// selection. The date filter dialog gets flag as true for Devices, false for single or virtual
	/// devices, and null for other types. hasDates is set for all three of these groups.
	/// </summary>
	public void RunAssessment(NodeConfig[] nodes)
	{
		if (IsEmpty(nodes))
		{
			return;
		}
		DirectReador reader = FontHelper.FindReader(nodes[0]);
		if (reader == null)
		{
			return;
		}
		bool? flag = null;
		bool hasDates = false;
		switch (nodeType)
		{
		case TypeNodeConfig.Devices:
			flag = true;
			hasDates = true;
			break;
		case TypeNodeConfig.DeviceNode:
		case TypeNodeConfig.VirtualDevices:
		case TypeNodeConfig.VDevNode:
			hasDates = true;
			flag = false;
			break;
		case TypeNodeConfig.Metrology:
			hasDates = true;
			break;
		}
		bool[] flags = new bool[9];
		if (!DateFilterDialog.ShowDateFilter(flag, out DateTime? startDate, out DateTime? endDate, out flags[0], out flags[1], out flags[2], out flags[3], out flags[4], out flags[5], out flags[6], out flags[7], out flags[8]))
		{
			return;
		}
		List<BDConfigTepl.Assessment.ResourceParameter> resourceParams = new List<BDConfigTepl.Assessment.ResourceParameter>();
		// In PROGRAMMIST view, DelResource deletes values whatever the per-task flags say.
		bool isSpecialMode = NodeActionFactory.ViewMode == AppMode.PROGRAMMIST;
		Action<BDConfigTepl.Assessment.ResourceParameter> applyParam = delegate(BDConfigTepl.Assessment.ResourceParameter r)
		{
			// DelResource runs nine times, once for each dialog flag stored in componentTask, so
			// values are deleted on each pass whose flag is set.
			if (hasDates)
			{
				r.componentTask = flags[0];
				DelResource(r, endDate, isSpecialMode);
				r.componentTask = flags[1];
				DelResource(r, endDate, isSpecialMode);
				r.componentTask = flags[2];
				DelResource(r, endDate, isSpecialMode);
				r.componentTask = flags[3];
				DelResource(r, endDate, isSpecialMode);
				r.componentTask = flags[4];
				DelResource(r, endDate, isSpecialMode);
				r.componentTask = flags[5];
				DelResource(r, endDate, isSpecialMode);
				r.componentTask = flags[6];
				DelResource(r, endDate, isSpecialMode);
				r.componentTask = flags[7];
				DelResource(r, endDate, isSpecialMode);
				r.componentTask = flags[8];
				DelResource(r, endDate, isSpecialMode);
			}
			else
			{
				DelResource(r, endDate, isSpecialMode);
			}
			// A parameter is queued when no dates apply, or when the reader's type is USPD. For
			// example, with nodeType Devices and a GSM reader, values are deleted but nothing is
			// queued, so the loading form does no reads.
			if (!hasDates)
			{
				resourceParams.Add(r);
			}
			else if (reader?.Type == ConnectType.enTypeConnect.USPD)
			{
				resourceParams.Add(r);
			}
		};
		foreach (NodeConfig nodeConfig in nodes)
		{
			NodeConfig node = nodeConfig;
			// Looks only at ResourceParameter nodes whose typ is ResourceParameter. When a start
			// date was chosen, a parameter with no priority parameter for the walked node is left
			// untouched.
			Utils.Navigator.ReqursiveLoopFix(node, delegate(NodeConfig r)
			{
				if (r is BDConfigTepl.Assessment.ResourceParameter && r.typ == TypeNodeConfig.ResourceParameter)
				{
					if (startDate.HasValue)
					{
						BDConfigTepl.Assessment.ResourceParameter resourceParameter = (BDConfigTepl.Assessment.ResourceParameter)r;
						if (resourceParameter.GetPriorityResourceParameter(node, deprecateTask: true) == null)
						{
							return false;
						}
					}
					applyParam(r as BDConfigTepl.Assessment.ResourceParameter);
				}
				return false;
			});
		}
		PlatformTools.ext.LoadingForm.Show(Program.GetMainForm(), delegate
		{
			if (resourceParams.Count > 0)
			{
				int timeout;
				if (!hasDates)
				{
					// When hasDates is set, the list is filled only for a USPD reader, so in
					// practice that path takes the 600000 case.
					timeout = 1000;
				}
				else
				{
					switch (reader.Type)
					{
					case ConnectType.enTypeConnect.HandGSM:
					case ConnectType.enTypeConnect.GSM:
					case ConnectType.enTypeConnect.IscraModem:
						timeout = 30000;
						break;
					case ConnectType.enTypeConnect.LPT:
					case ConnectType.enTypeConnect.OPTO:
					case ConnectType.enTypeConnect.OWEN:
					case ConnectType.enTypeConnect.AlfaOPTO:
					case ConnectType.enTypeConnect.USPD:
						timeout = 600000;
						break;
					default:
						timeout = 0;
						break;
					}
				}
				// Every queued parameter is appended to the first parameter's reader, not to its
				// own.
				DirectReador firstReader = resourceParams[0].TaskReadInterface;
				List<DeviceNode> devices = new List<DeviceNode>();
				foreach (BDConfigTepl.Assessment.ResourceParameter parameter in resourceParams)
				{
					// The Contains check keeps each device once, so ReadOff below runs once per
					// device even when several of its parameters were queued.
					DeviceNode deviceNode = parameter.PointNod?.Deviceparametr?.ParentNode as DeviceNode;
					if (deviceNode != null && !devices.Contains(deviceNode))
					{
						devices.Add(deviceNode);
					}
					firstReader.AppendParamReadSingl(parameter, timeout);
				}
				foreach (DeviceNode device in devices)
				{
					DirectReador deviceReader = FontHelper.FindReader(device);
					// Each device uses the reader found for that device, with a fixed date far in
					// the future as the argument.
					device.ReadOff(deviceReader, new DateTime(2090, 1, 1));
				}
			}
		}, "Запрос списков опроса...", "Поиск параметров");
		// With an administrator license, the status panel's reader is stopped and a completion
		// message is shown whenever GetPollingCount() is non-zero.
		if (AssessmentPanel.SharedLicenseState.licenseDescription.Contains("Администратор"))
		{
			ConnectionStatusPanel statusPanel = Program.GetMainForm().GetCurrentView();
			if (statusPanel.GetPollingCount() != 0)
			{
				statusPanel.StopReader();
				PlatformTools.ext.GuiHelper.ShowDialog("Длительные операции успешно завершены.", showAsError: false);
			}
		}
	}

	/// <summary>
	/// Writes one reading date, and for device-like types a set of task switches, to every resource
	/// parameter under the selection. Devices and DeviceNode also get a leading checkbox in the
	/// dialog. Other types outside the switch get only the date.
	/// </summary>
	public void EditResourceSettings(NodeConfig[] nodes)
	{
		if (IsEmpty(nodes))
		{
			return;
		}
		DirectReador reader = FontHelper.FindReader(nodes[0]);
		if (reader == null)
		{
			return;
		}
		bool canAddDefault = false;
		bool includeFlag = false;
		switch (nodeType)
		{
		case TypeNodeConfig.Devices:
		case TypeNodeConfig.DeviceNode:
			includeFlag = true;
			canAddDefault = true;
			break;
		case TypeNodeConfig.VirtualDevices:
		case TypeNodeConfig.VDevNode:
		case TypeNodeConfig.Metrology:
			canAddDefault = true;
			break;
		}
		List<object> fields = new List<object>();
		if (includeFlag)
		{
			fields.Add("Очистить счетчики опроса и ошибок");
			fields.Add(true);
		}
		fields.Add("Дата опроса");
		fields.Add(DateTime.Now);
		fields.Add("Быстрый");
		fields.Add(true);
		fields.Add("Авария");
		fields.Add(true);
		fields.Add("Расш. контракт");
		fields.Add(true);
		fields.Add("Контракт");
		fields.Add(true);
		fields.Add("Все сутки");
		fields.Add(true);
		fields.Add("Месяц");
		fields.Add(true);
		fields.Add("Время");
		fields.Add(true);
		object[] result = InputDialog.Show("Установить дату опроса по обьекту", fields.ToArray());
		if (result == null)
		{
			return;
		}
		// The dialog returns a value a field: without the leading field, index 0 is the date and 1
		// to 7 the flags; with it, every index is one higher.
		int first = includeFlag ? 1 : 0;
		if (includeFlag)
		{
			// Replaced by the checkbox answer read from the first dialog slot.
			includeFlag = (bool)result[0];
		}
		List<BDConfigTepl.Assessment.ResourceParameter> paramList = new List<BDConfigTepl.Assessment.ResourceParameter>();
		foreach (NodeConfig nodeConfig in nodes)
		{
			NodeConfig node = nodeConfig;
			// Takes ResourceParameter nodes of typ ResourceParameter directly. For Resource nodes,
			// and Node objects with a USPD2, it takes the priority parameter instead. A node that
			// is not a Resource gives null through the as-cast and adds nothing.
			Utils.Navigator.ReqursiveLoopFix(node, delegate(NodeConfig r)
			{
				if (r is BDConfigTepl.Assessment.ResourceParameter)
				{
					if (r.typ == TypeNodeConfig.ResourceParameter)
					{
						paramList.Add(r as BDConfigTepl.Assessment.ResourceParameter);
					}
				}
				else if ((r is BDConfigTepl.Assessment.Node && ((BDConfigTepl.Assessment.Node)r).USPD2 != null) || r.typ == TypeNodeConfig.Resource)
				{
					BDConfigTepl.Assessment.ResourceParameter priorityResourceParameter = (r as BDConfigTepl.Assessment.Resource)?.GetPriorityResourceParameter(node, deprecateTask: true);
					if (priorityResourceParameter != null)
					{
						paramList.Add(priorityResourceParameter);
					}
				}
				return false;
			});
		}
		PlatformTools.ext.LoadingForm.Show(Program.GetMainForm(), delegate
		{
			if (paramList.Count > 0)
			{
				// BgnActivity and EndActivity bracket the whole batch. The finally ensures
				// EndActivity runs even when a WriteRegister call throws.
				reader.BgnActivity();
				try
				{
					foreach (BDConfigTepl.Assessment.ResourceParameter parameter in paramList)
					{
						// For example, with the leading checkbox, first is 1, so the date is
						// result[1] and Flag reads result[6].
						parameter.ReadingTime = (DateTime)result[first];
						if (canAddDefault)
						{
							parameter.Flag = (bool)result[first + 5];
							parameter.CRC = (bool)result[first + 4];
							parameter.TimeSync = (bool)result[first + 1];
							parameter.Regpod = (bool)result[first + 6];
							parameter.Utro = (bool)result[first + 2];
							parameter.Month = (bool)result[first + 3];
						}
						parameter.WriteRegister(reader);
					}
				}
				finally
				{
					reader.EndActivity();
				}
			}
		}, "Запись даты опроса...", "Обработка запросов");
	}

	/// <summary>
	/// Adds the search action and the date-setting action. Both clear the selection when used, and
	/// only the second is marked modified.
	/// </summary>
	public void AddAssessmentItems()
	{
		menuItems.Add(new ActionMenuItem("Поиск параметров", Resources2.GetBitmap01(), false, RunAssessment, "Поиск списков опроса по объекту", true)
		{
			clearSelection = true
		});
		ActionMenuItem actionMenuItem = new ActionMenuItem("Установить дату опроса", Resources2.GetBitmap02(), false, EditResourceSettings, "Установить дату опроса по объекту", true);
		actionMenuItem.SetModified(true);
		actionMenuItem.clearSelection = true;
		menuItems.Add(actionMenuItem);
	}

	/// <summary>
	/// Items are appended in a fixed order: the custom action, copy and paste, the two assessment
	/// items, then delete. A null action simply leaves out the first item.
	/// </summary>
	public void AddMenuItem(Action<NodeConfig[]> action, string text, string description, bool addCopyPaste, bool addAssessment, string deleteDescription)
	{
		if (action != null)
		{
			ActionMenuItem actionMenuItem = new ActionMenuItem(text, Resources2.GetBitmap16(), false, action, description, true);
			actionMenuItem.SetModified(true);
			actionMenuItem.resetListViewOnFinish = true;
			menuItems.Add(actionMenuItem);
		}
		if (addCopyPaste)
		{
			AddCopyPasteItems();
		}
		if (addAssessment)
		{
			AddAssessmentItems();
		}
		if (deleteDescription != null)
		{
			// The delete action is added only when a description is given.
			ActionMenuItem deleteItem = new ActionMenuItem("Удалить", Resources2.GetBitmap21(), false, DeleteSelectedNodes, deleteDescription, false);
			deleteItem.SetModified(true);
			menuItems.Add(deleteItem);
		}
	}

	/// <summary>
	/// Every node is cast to TypesPlaceNode, so a selection holding another node type throws.
	/// </summary>
	public void AddTypePlaces(NodeConfig[] nodes)
	{
		if (IsEmpty(nodes))
		{
			return;
		}
		foreach (NodeConfig node in nodes)
		{
			((BDConfigTepl.Dictionary.TypesPlaceNode)node).NewTypePlace();
		}
	}

	public void AddPropertyTypePlaces(NodeConfig[] nodes)
	{
		if (IsEmpty(nodes))
		{
			return;
		}
		foreach (NodeConfig node in nodes)
		{
			((BDConfigTepl.Dictionary.TypePlaceAdditionProperties)node).NewPropertyTypePlace();
		}
	}

	public void AddTypeSensors(NodeConfig[] nodes)
	{
		if (IsEmpty(nodes))
		{
			return;
		}
		foreach (NodeConfig node in nodes)
		{
			((BDConfigTepl.Dictionary.TypesSensor)node).NewTypeSensor();
		}
	}

	/// <summary>
	/// Dispatches on each node's own typ, so a mixed selection works; any other type is skipped.
	/// </summary>
	public void AddValueNodes(NodeConfig[] nodes)
	{
		if (IsEmpty(nodes))
		{
			return;
		}
		for (int i = 0; i < nodes.Length; i++)
		{
			switch (nodes[i].typ)
			{
			case TypeNodeConfig.MetrologicalValues:
				(nodes[i] as MetrologicalValuesNode).NewMetrologicalValueNode();
				break;
			case TypeNodeConfig.UserValues:
				(nodes[i] as BDConfigTepl.UserValuesNode).NewUserValueNode();
				break;
			case TypeNodeConfig.ContractValues:
				(nodes[i] as BDConfigTepl.ContractValuesNode).NewContractValueNode();
				break;
			}
		}
	}

	/// <summary>
	/// result[1] is the type place chosen from the first node's dictionaries. Each selected node
	/// gets its own new Node with the same name and type.
	/// </summary>
	public void AddAssessmentNodes(NodeConfig[] nodes)
	{
		if (IsEmpty(nodes))
		{
			return;
		}
		BDConfigTepl.Dictionary.DictionariesNode dictionariesNode = Utils.Navigator.FindDictonarys(nodes[0]);
		object[] result = InputDialog.Show("Новый пункт учета", new object[] { "Наименование", "", "Тип", dictionariesNode.TypesPlace.ChildNod });
		if (result == null)
		{
			return;
		}
		foreach (NodeConfig node in nodes)
		{
			node.AddChild(new BDConfigTepl.Assessment.Node((string)result[0], string.Empty, (BDConfigTepl.Dictionary.TypePlaceNode)result[1]));
		}
	}

	/// <summary>
	/// Offers only resource types missing from every selected place. A type present in any place is
	/// dropped; for example, if one place has X and another Y, neither X nor Y is offered. Walking
	/// indices downward keeps RemoveAt from shifting entries not yet visited.
	/// </summary>
	public void AddMissingResources(NodeConfig[] nodes)
	{
		if (IsEmpty(nodes))
		{
			return;
		}
		List<NodeConfig> resourceTypes = new List<NodeConfig>(Utils.Navigator.FindDictonarys(nodes[0]).TypesResource.ChildNod);
		foreach (BDConfigTepl.Assessment.Node node in nodes)
		{
			for (int index = resourceTypes.Count - 1; index >= 0; index--)
			{
				BDConfigTepl.Assessment.Resource[] resources = node.Resource;
				foreach (BDConfigTepl.Assessment.Resource resource in resources)
				{
					if (resourceTypes[index] == resource.Type)
					{
						resourceTypes.RemoveAt(index);
						break;
					}
				}
			}
		}
		if (resourceTypes.Count <= 0)
		{
			PlatformTools.ext.GuiHelper.ShowDialog("В системе нет подходящих типов ресурсов для данного пункта учета.", showAsError: false);
			return;
		}
		object[] result = InputDialog.Show("Введите новый ресурс", new object[] { "Тип", resourceTypes.ToArray() });
		if (result != null)
		{
			for (int i = 0; i < nodes.Length; i++)
			{
				((BDConfigTepl.Assessment.Node)nodes[i]).NewResource((BDConfigTepl.Dictionary.TypeResource)result[0]);
			}
		}
	}

	/// <summary>
	/// Casts every node to Node, so only a selection of places is valid, and passes all of them to
	/// one form.
	/// </summary>
	public void ShowInsertResources(NodeConfig[] nodes)
	{
		if (IsEmpty(nodes))
		{
			return;
		}
		BDConfigTepl.Assessment.Node[] places = new BDConfigTepl.Assessment.Node[nodes.Length];
		for (int i = 0; i < nodes.Length; i++)
		{
			places[i] = (BDConfigTepl.Assessment.Node)nodes[i];
		}
		PlatformTools.PlaceInsertResourcesForm.Show(places);
	}

	/// <summary>
	/// Only the first selected node is edited. The using block disposes the form after its modal
	/// dialog closes.
	/// </summary>
	public void EditPlacePattern(NodeConfig[] nodes)
	{
		if (IsEmpty(nodes))
		{
			return;
		}
		using (PlatformTools.PlacePaternEditForm placePaternEditForm = new PlatformTools.PlacePaternEditForm((BDConfigTepl.Assessment.Node)nodes[0], Program.GetMainForm().BuildImageList(), Program.GetTemplatePath()))
		{
			placePaternEditForm.CreatePatern(nodes[0], Program.GetMainForm().BuildImageList());
			placePaternEditForm.ShowDialog();
		}
	}

	/// <summary>
	/// Only the first node is used, and it must be an assessment Node for the cast to succeed.
	/// </summary>
	public void PasteFromExcel(NodeConfig[] nodes)
	{
		if (!IsEmpty(nodes))
		{
			using (PlatformTools.Import.Excel.PasteDialog pasteDialog = new PlatformTools.Import.Excel.PasteDialog((BDConfigTepl.Assessment.Node)nodes[0], null))
			{
				pasteDialog.ShowDialog();
			}
		}
	}

	/// <summary>
	/// The as-cast passes null to the form when the first node is not an assessment Node, instead
	/// of throwing.
	/// </summary>
	public void ExportElectro(NodeConfig[] nodes)
	{
		if (!IsEmpty(nodes))
		{
			PlatformTools.Export.XML.ExportElectroForm.Show(Utils.Navigator.FindBDNode(nodes[0]), nodes[0] as BDConfigTepl.Assessment.Node);
		}
	}

	/// <summary>
	/// A null type makes AddConnection add the type list to its dialog.
	/// </summary>
	public void AddDefaultConnection(NodeConfig[] nodes)
	{
		AddConnection(nodes, null);
	}

	/// <summary>
	/// Each selected node must be an assessment Node; the cast throws otherwise.
	/// </summary>
	public void AddUspd(NodeConfig[] nodes)
	{
		if (IsEmpty(nodes))
		{
			return;
		}
		foreach (NodeConfig node in nodes)
		{
			((BDConfigTepl.Assessment.Node)node).AddUSPD();
		}
	}

	public void AddUspd2(NodeConfig[] nodes)
	{
		if (IsEmpty(nodes))
		{
			return;
		}
		foreach (NodeConfig node in nodes)
		{
			((BDConfigTepl.Assessment.Node)node).AddUSPD2();
		}
	}

	public void EditPlaceComplex(NodeConfig[] nodes)
	{
		if (IsEmpty(nodes))
		{
			return;
		}
		BDConfigTepl.Assessment.Node[] places = new BDConfigTepl.Assessment.Node[nodes.Length];
		for (int i = 0; i < nodes.Length; i++)
		{
			places[i] = (BDConfigTepl.Assessment.Node)nodes[i];
		}
		PlatformTools.PlaceComplexEditForm placeComplexEditForm = new PlatformTools.PlaceComplexEditForm(places);
		placeComplexEditForm.ShowDialog();
	}

	/// <summary>
	/// Fixed HAND type, so the dialog shows no type list.
	/// </summary>
	public void AddSerialConnection(NodeConfig[] nodes)
	{
		AddConnection(nodes, ConnectType.enTypeConnect.HAND);
	}

	/// <summary>
	/// Fixed LPT type, so no type list is asked for.
	/// </summary>
	public void AddTcpConnection(NodeConfig[] nodes)
	{
		AddConnection(nodes, ConnectType.enTypeConnect.LPT);
	}

	/// <summary>
	/// Fixed GSM type, so no type list is asked for.
	/// </summary>
	public void AddModemConnection(NodeConfig[] nodes)
	{
		AddConnection(nodes, ConnectType.enTypeConnect.GSM);
	}

	/// <summary>
	/// Starts Server104.exe from the application's base directory. The arguments, separated by
	/// spaces, are /Slave or /Master, then the priority port, address, MaxRepeat and TimeOutSend of
	/// the first node.
	/// </summary>
	public void RunUspdTool(NodeConfig[] nodes)
	{
		if (IsEmpty(nodes))
		{
			return;
		}
		USPDNode uSPDNode = (USPDNode)nodes[0];
		using (PlatformTools.ext.ExternalExecuteForm externalExecuteForm = new PlatformTools.ext.ExternalExecuteForm(new Process
		{
			StartInfo = 
			{
				FileName = AppDomain.CurrentDomain.BaseDirectory + "Server104.exe",
				Arguments = string.Format("{0} {1} {2} {3} {4}", uSPDNode.SlaveOn ? "/Slave" : "/Master", uSPDNode.PriorityIP.Port, uSPDNode.PriorityIP.Address, uSPDNode.MaxRepeat, uSPDNode.TimeOutSend)
			}
		}))
		{
			// The form runs the process modally and is disposed when the dialog closes.
			externalExecuteForm.ShowDialog();
		}
	}

	public void ShowUspdStructure(NodeConfig[] nodes)
	{
		// The pattern match makes a first node that is not a USPDNode a silent no-op.
		if (IsEmpty(nodes) || !(nodes[0] is USPDNode uSPDNode))
		{
			return;
		}
		// The .tmp file that GetTempFileName created only gives the name of the .xml file; both go
		// once the structure was shown.
		string tempFile = Path.GetTempFileName();
		string xmlFile = Path.ChangeExtension(tempFile, "xml");
		File.Delete(tempFile);
		try
		{
			// Code page 1251 (Windows-1251) matches the encoding used for the other structure
			// files in this class.
			XmlTextWriter xmlTextWriter = new XmlTextWriter(xmlFile, Encoding.GetEncoding(1251));
			xmlTextWriter.Formatting = Formatting.Indented;
			// Disposing the writer flushes and closes the file before the form reads it.
			using (xmlTextWriter)
			{
				uSPDNode.GetStruct().Save(xmlTextWriter);
			}
		}
		catch (Exception error)
		{
			// A write failure is logged and nothing is shown.
			Logger.Error(error, "Ошибка записи структуры USPD во временный файл");
			return;
		}
		try
		{
			PlatformTools.UspdUploadForm.ShowStructure(uSPDNode, xmlFile);
		}
		finally
		{
			// The finally removes the file even when the form throws.
			File.Delete(xmlFile);
		}
	}

	public void UploadFirmware(NodeConfig[] nodes)
	{
		// A non-USPDNode first node does nothing.
		if (IsEmpty(nodes) || !(nodes[0] is USPDNode uSPDNode))
		{
			return;
		}
		using OpenFileDialog openFileDialog = new OpenFileDialog
		{
			AddExtension = true,
			CheckPathExists = true,
			DefaultExt = "uspd",
			Filter = "Файлы прошивки UPPD|*.uspd|Все файлы|*.*",
			InitialDirectory = Environment.CurrentDirectory,
			ValidateNames = true
		};
		// Only an OK result passes the chosen path on; cancelling uploads nothing.
		if (openFileDialog.ShowDialog() == DialogResult.OK)
		{
			PlatformTools.UspdUploadForm.ShowFirmware(uSPDNode, openFileDialog.FileName);
		}
	}

	public void SaveUspdStructure(NodeConfig[] nodes)
	{
		if (IsEmpty(nodes))
		{
			return;
		}
		// The structure is built before the dialog opens, even if the user then cancels. The
		// direct cast throws for a node that is not a USPDNode.
		XmlDocument @struct = ((USPDNode)nodes[0]).GetStruct();
		using SaveFileDialog saveFileDialog = new SaveFileDialog
		{
			AddExtension = true,
			ValidateNames = true,
			CheckPathExists = true,
			DefaultExt = "xml",
			Filter = "Конфигурационные файлы|*.xml|Все файлы|*.*",
			InitialDirectory = Environment.CurrentDirectory
		};
		if (saveFileDialog.ShowDialog() == DialogResult.OK)
		{
			// The using declaration disposes the writer at the end of the block, which flushes the
			// saved file.
			XmlTextWriter xmlTextWriter = new XmlTextWriter(saveFileDialog.FileName, Encoding.GetEncoding(1251));
			xmlTextWriter.Formatting = Formatting.Indented;
			using XmlTextWriter w = xmlTextWriter;
			@struct.Save(w);
		}
	}

	public void SaveUspd2Structure(NodeConfig[] nodes)
	{
		if (IsEmpty(nodes))
		{
			return;
		}
		// The same flow as SaveUspdStructure, for a USPDNode2.
		XmlDocument @struct = ((USPDNode2)nodes[0]).GetStruct();
		using SaveFileDialog saveFileDialog = new SaveFileDialog
		{
			AddExtension = true,
			ValidateNames = true,
			CheckPathExists = true,
			DefaultExt = "xml",
			Filter = "Конфигурационные файлы|*.xml|Все файлы|*.*",
			InitialDirectory = Environment.CurrentDirectory
		};
		if (saveFileDialog.ShowDialog() == DialogResult.OK)
		{
			XmlTextWriter xmlTextWriter = new XmlTextWriter(saveFileDialog.FileName, Encoding.GetEncoding(1251));
			xmlTextWriter.Formatting = Formatting.Indented;
			using XmlTextWriter w = xmlTextWriter;
			@struct.Save(w);
		}
	}

	/// <summary>
	/// Adds parameter groups to resources. If the selected resources differ in type, the user may
	/// continue with only the first one. Only group types missing from every remaining resource are
	/// offered.
	/// </summary>
	public void AddResourceGroups(NodeConfig[] nodes)
	{
		if (IsEmpty(nodes))
		{
			return;
		}
		bool mixedTypes = false;
		for (int i = 1; i < nodes.Length; i++)
		{
			if ((nodes[0] as BDConfigTepl.Assessment.Resource).Type != (nodes[i] as BDConfigTepl.Assessment.Resource).Type)
			{
				mixedTypes = true;
				break;
			}
		}
		if (mixedTypes)
		{
			if (!PlatformTools.ext.GuiHelper.ShowDialogQuery("Выбранный список ресурсов содержит различные типы.\r\nСоздания групп параметров будет произведена только для первого ресурса.\r\nПродолжить?", showAsError: false))
			{
				return;
			}
			nodes = new NodeConfig[1] { nodes[0] };
		}
		BDConfigTepl.Dictionary.DictionariesNode dictionariesNode = Utils.Navigator.FindDictonarys(nodes[0]);
		List<NodeConfig> groupTypes = new List<NodeConfig>((nodes[0] as BDConfigTepl.Assessment.Resource).Type.TypeResourceGroups);
		for (int index = groupTypes.Count - 1; index >= 0; index--)
		{
			foreach (NodeConfig nodeConfig in nodes)
			{
				BDConfigTepl.Assessment.Resource resource = (BDConfigTepl.Assessment.Resource)nodeConfig;
				bool found = false;
				BDConfigTepl.Assessment.ResourceGroup[] groupParametrs = resource.GroupParametrs;
				foreach (BDConfigTepl.Assessment.ResourceGroup resourceGroup in groupParametrs)
				{
					// After a match the loops break, so one index is removed only once. A second
					// RemoveAt at the same index would drop a different, unchecked entry.
					if (groupTypes[index] == resourceGroup.Type)
					{
						groupTypes.RemoveAt(index);
						found = true;
						break;
					}
				}
				if (found)
				{
					break;
				}
			}
		}
		if (groupTypes.Count <= 0)
		{
			PlatformTools.ext.GuiHelper.ShowDialog("В системе нет подходящих типов групп параметров для данного ресурса.", showAsError: false);
			return;
		}
		object[] result = InputDialog.Show("Введите новую группу параметров", new object[] { "Тип", groupTypes.ToArray() });
		if (result != null)
		{
			foreach (NodeConfig nodeConfig in nodes)
			{
				((BDConfigTepl.Assessment.Resource)nodeConfig).NewResourceGroup((BDConfigTepl.Dictionary.TypeResourceGroup)result[0]);
			}
		}
	}

	/// <summary>
	/// Adds parameters to groups, restricting the choice just as AddResourceGroups does, but keyed
	/// on the group type. The result holds the type at 0, the date at 1, seven checkboxes at 2 to 8
	/// and the poll shift at 9.
	/// </summary>
	public void AddResourceParameters(NodeConfig[] nodes)
	{
		if (IsEmpty(nodes))
		{
			return;
		}
		bool mixedTypes = false;
		for (int i = 1; i < nodes.Length; i++)
		{
			if ((nodes[0] as BDConfigTepl.Assessment.ResourceGroup).Type != (nodes[i] as BDConfigTepl.Assessment.ResourceGroup).Type)
			{
				mixedTypes = true;
				break;
			}
		}
		if (mixedTypes)
		{
			if (!PlatformTools.ext.GuiHelper.ShowDialogQuery("Выбранный список групп параметров содержит различные типы.\r\nСоздания параметра будет произведена только для первого ресурса.\r\nПродолжить?", showAsError: false))
			{
				return;
			}
			nodes = new NodeConfig[1] { nodes[0] };
		}
		BDConfigTepl.Dictionary.DictionariesNode dictionariesNode = Utils.Navigator.FindDictonarys(nodes[0]);
		List<NodeConfig> parameterTypes = new List<NodeConfig>((nodes[0] as BDConfigTepl.Assessment.ResourceGroup).Type.TypeResourceParameter);
		for (int index = parameterTypes.Count - 1; index >= 0; index--)
		{
			foreach (NodeConfig nodeConfig in nodes)
			{
				BDConfigTepl.Assessment.ResourceGroup resourceGroup = (BDConfigTepl.Assessment.ResourceGroup)nodeConfig;
				bool found = false;
				foreach (BDConfigTepl.Assessment.ResourceParameter parameter in resourceGroup.ChildNod)
				{
					if (parameterTypes[index] == parameter.Type)
					{
						parameterTypes.RemoveAt(index);
						found = true;
						break;
					}
				}
				if (found)
				{
					break;
				}
			}
		}
		if (parameterTypes.Count <= 0)
		{
			PlatformTools.ext.GuiHelper.ShowDialog("В системе нет подходящих типов параметров для данной группы параметров.", showAsError: false);
			return;
		}
		object[] result = InputDialog.Show("Введите новый параметр ресурса", new object[] { "Тип", parameterTypes.ToArray(), "Дата опроса", DateTime.Now, "Все сутки", false, "Авария", false, "Расш. контракт", false, "Контракт", false, "Быстрый", false, "Месяц", false, "Время", false, "Сдвиг опроса", 1000 });
		if (result == null)
		{
			return;
		}
		foreach (NodeConfig nodeConfig in nodes)
		{
			BDConfigTepl.Assessment.ResourceParameter resourceParameter = ((BDConfigTepl.Assessment.ResourceGroup)nodeConfig).NewResourceParametr((BDConfigTepl.Dictionary.TypeResourceParameter)result[0]);
			// Every task of the new parameter gets the same start date and period.
			BDConfigTepl.TaskTypes[] allTaskTypes = (BDConfigTepl.TaskTypes[])Enum.GetValues(typeof(BDConfigTepl.TaskTypes));
			foreach (BDConfigTepl.TaskTypes taskType in allTaskTypes)
			{
				resourceParameter.ParametrTasks.tsk[taskType].DateStart = (DateTime)result[1];
				// The cast needs each TaskTypes value plus one to land on a checkbox slot; for
				// example, a value of 1 reads result[2].
				resourceParameter.ParametrTasks.tsk[taskType].Activ = (bool)result[(int)taskType + 1];
				resourceParameter.ParametrTasks.tsk[taskType].Period = (int)result[9];
			}
		}
	}

	/// <summary>
	/// Same as AddDefaultConnection: a null type adds the type list to the dialog.
	/// </summary>
	public void AddConnectionGroup(NodeConfig[] nodes)
	{
		AddConnection(nodes, null);
	}

	public void AddConfiguration(NodeConfig[] nodes)
	{
		if (IsEmpty(nodes))
		{
			return;
		}
		object[] result = InputDialog.Show("Создать конфигурацию", new object[] { "Наименование", string.Empty });
		if (result == null)
		{
			return;
		}
		// Every selected node is cast to ConnectNode.
		foreach (ConnectNode connectNode in nodes)
		{
			// A connection type limited to one configuration gets a message instead of a new
			// configuration once it has one. Other selected nodes are still processed.
			if (connectNode.Count >= 1 && ConnectType.IsSingleConfiguration(connectNode.TypeConnect))
			{
				PlatformTools.ext.GuiHelper.ShowDialog(string.Format("Тип подключения '{0}' '{1}' позволяет использовать только одну конфигурацию на подключение.", connectNode.Name, connectNode.Type.DisplayName), showAsError: false);
			}
			else
			{
				connectNode.NewCongiguration().Name = (string)result[0];
			}
		}
	}

	/// <summary>
	/// Each selected configuration gets one new device of the chosen type, with the entered serial
	/// number.
	/// </summary>
	public void AddDevices(NodeConfig[] nodes)
	{
		if (IsEmpty(nodes))
		{
			return;
		}
		BDConfigTepl.Dictionary.DictionariesNode dictionariesNode = Utils.Navigator.FindDictonarys(nodes[0]);
		object[] result = InputDialog.Show("Добавить устройство", new object[] { "Тип", dictionariesNode.TypesDevice.ChildNod, "Серийный номер", string.Empty, "Счетчик пароль", 250 });
		if (result == null)
		{
			return;
		}
		foreach (NodeConfig node in nodes)
		{
			((ConnectConfigNode)node).NewDevice((result[0] as BDConfigTepl.Dictionary.TypeDevice).id).Numbe = (string)result[1];
		}
	}

	public void InsertDevices(NodeConfig[] nodes)
	{
		if (IsEmpty(nodes))
		{
			return;
		}
		ConnectConfigNode[] configs = new ConnectConfigNode[nodes.Length];
		for (int i = 0; i < nodes.Length; i++)
		{
			configs[i] = (ConnectConfigNode)nodes[i];
		}
		PlatformTools.ConnectInsertDevicesForm.Show(configs);
	}

	/// <summary>
	/// Creates one device per non-blank line of a Windows-1251 text file in every selected
	/// configuration. If the result is not a FileInfo or the file does not exist, the method
	/// returns without a message; a read error shows one.
	/// </summary>
	public void ImportDevicesFromFile(NodeConfig[] nodes)
	{
		if (IsEmpty(nodes))
		{
			return;
		}
		BDConfigTepl.Dictionary.DictionariesNode dictionariesNode = Utils.Navigator.FindDictonarys(nodes[0]);
		object[] result = InputDialog.Show("Добавить устройство", new object[] { "Тип", dictionariesNode.TypesDevice.ChildNod, "Файл каталога адресов", new FileInfo("\\ИАСКУЭ Лайт\\шаблон_адресов.txt"), "Очистить пароль", false });
		if (result == null)
		{
			return;
		}
		if (!(result[1] is FileInfo fileInfo) || !fileInfo.Exists)
		{
			return;
		}
		string[] lines;
		try
		{
			lines = File.ReadAllLines(fileInfo.FullName, Encoding.GetEncoding(1251));
		}
		catch
		{
			PlatformTools.ext.GuiHelper.ShowDialog("Файл названия подключений занят другой программой.", showAsError: true);
			return;
		}
		// Lines are trimmed, and blank ones become null so the loop below skips them.
		for (int i = 0; i < lines.Length; i++)
		{
			if (lines[i] != null)
			{
				lines[i] = lines[i].Trim();
				if (lines[i].Length <= 0)
				{
					lines[i] = null;
				}
			}
		}
		int count = 0;
		int id = (result[0] as BDConfigTepl.Dictionary.TypeDevice).id;
		// For example, two configurations and a file with three names and one blank line give six
		// devices, and count reports 6.
		foreach (ConnectConfigNode connectConfigNode in nodes)
		{
			foreach (string line in lines)
			{
				if (line != null)
				{
					connectConfigNode.NewDevice(id).Numbe = line;
					count++;
				}
			}
		}
		if (count > 0)
		{
			// GetNumEnding chooses the noun ending for count. The type name comes from the device
			// dictionary of the first node's database.
			PlatformTools.ext.GuiHelper.ShowDialog(string.Format("Добавлено {0} устройств{1} в каталог устройств \"{2}\"", count, PlatformTools.ext.StringHelper.GetNumEnding(count, new string[] { "о", "о", "" }), Utils.Navigator.FindBDNode(nodes[0]).Dictionaries.TypesDevice.GetDevName(id)), showAsError: false);
		}
	}

	/// <summary>
	/// Удаляет данные параметра ресурса после даты окончания (все, когда она не задана), чтобы
	/// они были прочитаны заново: when the parameter's flag of this pass (componentTask) is set,
	/// or always in the special mode.
	/// </summary>
	private void DelResource(BDConfigTepl.Assessment.ResourceParameter parameter, DateTime? endDate, bool special)
	{
		// A parameter without a TaskReadInterface has nothing deleted.
		if (parameter.componentTask || special)
			parameter.TaskReadInterface?.DeleteValues(parameter, endDate);
	}
}
