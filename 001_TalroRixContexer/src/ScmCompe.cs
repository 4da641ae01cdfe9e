/*
 * Runs a five-day-per-week supply-chain game for groups of players, reading and writing sheets of
 * a host project, and the host drives it through Invoke with four actions. Initialization,
 * GenerateOrders, Simulation and NextPeriod must run in that order, and each one checks that the
 * step before it has run. Each nested component binds one sheet and keeps an in-memory list. The
 * shared Model hands every component a reference to the others, so they read each other's lists
 * directly. Stock and assets carry a settled value plus a pending change that is folded in at day
 * end, and costs are collected as Account entries that are written to a sheet per player and week.
 * The static week counter and the random generator are shared by every component.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace TalroRix.Contexer
{
    /// <summary>
    /// ＳＣＭコンペの管理センターアドインです。
    /// </summary>
    public class ScmCompe : IContexerAddin
	{
		///<sumary>
		///アドインの識別子を取得します。空欄の場合クラス名になります。 
		///<sumary>
		public string Id { get { return idStr; } }
		private string idStr = "ScmCompe";
		///<sumary>
		///アドインの作成者を取得します。
		///<sumary>
		public string Author { get { return authorStr; } }
		private string authorStr = "TalroRix";
		///<sumary>
		///アドインの説明です。
		///<sumary>
		public string Phrase { get { return phraseStr; } }
		private string phraseStr = "";
		///<sumary>
		///アドインの属性情報です。
		///<sumary>
		public string Group { get { return groupStr; } }
		private string groupStr = "";
		///<sumary>
		///アドインの名称です。
		///<sumary>
		public string Name { get { return nameStr; } }
		private string nameStr = "管理センター";
		///<sumary>
		///アドインのバージョンを取得します。
		///<sumary>
		public string Version { get { return Assembly.GetExecutingAssembly().GetName().Version.ToString(); } }
		///<sumary>
		///アドインの詳細情報を取得します。空欄の場合、名称＋バージョン情報になります。 
		///<sumary>
		public string Description { get { return descriptionStr; } }
		private string descriptionStr = "";
		///<sumary>
		///アドインのホスト情報を取得します。 
		///<sumary>
		public IAddinHost Host { get { return hostVar; } set { hostVar = value; } }
        /// <summary>
        /// Backing field for Host. Every Information helper and Start call Host.InvokeMethod or
        /// Host.GetProperty, so the host must be assigned before Start; a null host would throw
        /// NullReferenceException on the first call.
        /// </summary>
        IAddinHost hostVar;
        ///<sumary>
        ///アドインを保存の実行メニュー表示するか
        ///<sumary>
        public bool ShowInMenu { get { return false; } }

		#region Information Functions

		/// <summary>
		/// メッセージボックスで表示します。
		/// </summary>
		private void InformMessage(string message)
		{
			// Passes the host an action name and an argument array; this add-in never reads a
			// result back from these helper calls.
			Host.InvokeMethod(this, "InformMessage", new object[] { message });
		}

		/// <summary>
		/// プログレスバーを起動します。
		/// </summary>
		private void ProgressStart(int cnt)
		{
			// Called with the day count just before Simulation's daily loop; ProgressAdd is then
			// called once per simulated day and ProgressEnd after the loop, so the bar advances
			// exactly days times.
			Host.InvokeMethod(this, "ProgressStart", new object[] { cnt });
		}

		/// <summary>
		/// プログレスバーを１つ進めます。
		/// </summary>
		private void ProgressAdd()
		{
			// The host action takes no arguments, so null is passed instead of an empty array.
			Host.InvokeMethod(this, "ProgressAdd", null);
		}

		/// <summary>
		/// プログレスバーを閉じます。
		/// </summary>
		private void ProgressEnd()
		{
			Host.InvokeMethod(this, "ProgressEnd", null);
		}

		/// <summary>
		/// データを再表示します。
		/// </summary>
		private void RedrawData()
		{
			// Asks the host to refresh its views; GenerateOrders, Simulation and NextPeriod call
			// it after their sheet writes so the user sees the new rows.
			Host.InvokeMethod(this, "RedrawData", null);
		}

		/// <summary>
		/// メッセージボックスで表示します。
		/// </summary>
		private void ShowMessage(string message)
		{
			// Used both for progress notes after each action and by Invoke's catch block to show
			// an exception's message.
			Host.InvokeMethod(this, "ShowMessage", new object[] { message });
		}
		#endregion

        #region IContexerAddin メンバ

        /// <summary>
        /// 処理開始コールバック関数です。Start関数の次に呼び出されます。 
        /// </summary>
        public void Run()
        {
        }

        /// <summary>
        /// 起動時にコールされます。アドインをシステムにロードした直後に実行されます。 
        /// </summary>
        public void Start()
        {
			// Takes the project from the host and keeps it; setTables later copies it into the
			// Model, and every component's Initialize calls GetContext on it, so Start must run
			// before the first Initialization.
			this.database = (Project)Host.GetProperty(this, "Database");
		}

		/// <summary>
		/// Running状態からの終了依頼をコールされる。 
		/// </summary>
		public void Stop()
        {
        }

		/// <summary>
		/// アドインの処理呼び出しコールバック関数です。
		/// </summary>
		public object Invoke(string actionName, object[] args)
		{
			// Dispatches by exact action name. Any exception thrown inside an action is caught and
			// shown as a message, so the host receives null both for a failure and for a normal
			// finish; only NextPeriod at the end of the round returns true.
			try
			{
				// Names are compared with ordinal string equality, so a name differing only in
				// case or width falls through to the null return below.
				if (actionName == "Initialization")
				{
					return Initialization();
				}
				if (actionName == "GenerateOrders")
				{
					return GenerateOrders();
				}
				if (actionName == "Simulation")
				{
					return Simulation();
				}
				if (actionName == "NextPeriod")
				{
					return NextPeriod();
				}
				// An unknown action name does nothing and returns null rather than throwing.
				return null;
			}
			catch (Exception ex)
			{
				// Showing the message instead of rethrowing leaves any partly updated lists and
				// sheets as they were at the failure point.
				ShowMessage(ex.Message);
				return null;
			}
		}
		#endregion

		/// <summary>
		/// Base text for the window title; redrawTitle appends the 1-based week number to it on
		/// every refresh.
		/// </summary>
		private string title = "SCMコンペ";
		/// <summary>
		/// Passes a cursor name to the host; Simulation sets "WaitCursor" before its long daily
		/// loop and "Default" after.
		/// </summary>
		private void setCursor(string name)
		{
			Host.InvokeMethod(this, "SetCursor", new object[] { name });
		}

		/// <summary>
		/// Maps an equipment type, process category or item id to a stage from 1 to 3. Known type
		/// names are checked first, then the leading character of the value, and anything else
		/// falls to 1. For example "トラックＢ" gives 3, "2A" gives 2, and "MA", an empty string or null
		/// give 1. Stage decides which player owns an item, equipment or stock.
		/// </summary>
		private static int StageVal(String val)
		{
			if (val == null)
			{
				return 1;
			}
			if (val == "加工")
			{
				return 1;
			}
			if (val == "仕上")
			{
				return 1;
			}
			if (val == "加工ライン")
			{
				return 1;
			}
			if (val == "仕上ライン")
			{
				return 1;
			}
			if (val == "組立Ａ")
			{
				return 2;
			}
			if (val == "組立Ｂ")
			{
				return 2;
			}
			if (val == "ラインＡ")
			{
				return 2;
			}
			if (val == "ラインＢ")
			{
				return 2;
			}
			if (val == "トラックＡ")
			{
				return 3;
			}
			if (val == "トラックＢ")
			{
				return 3;
			}
			if (val == "トラックＣ")
			{
				return 3;
			}
			// Leading-digit fallback used for item ids, so item "3X" is stage 3 and its "2X" child
			// is stage 2.
			if (val.StartsWith("1"))
			{
				return 1;
			}
			if (val.StartsWith("2"))
			{
				return 2;
			}
			if (val.StartsWith("3"))
			{
				return 3;
			}

			// Default stage for unmatched values, including an empty string.
			return 1;
		}

		private void redrawTitle()
		{
			// week counts from 0 internally, so the title shows week 0 as "第1週".
			int current = week + 1;
			string titleText = title;
            titleText += "（第" + current.ToString() + "週）";

			Host.InvokeMethod(this, "SetTitle", new object[] { titleText });
		}

		/// <summary>
		/// Resets the round to week 0 and rebuilds all in-memory state from the master sheets. The
		/// order matters: components are bound first, masters are loaded before demand is pushed
		/// down the bill of materials, equipment exists before the capacity sheet is applied, and
		/// stocks exist before the inventory sheet seeds them. The capacity and inventory sheets
		/// are read before they are cleared.
		/// </summary>
		private object Initialization()
		{
			setTables();
			// Clears the order, record and plan sheets. The capacity and inventory order sheets
			// are left intact here because TranslateOrders below still has to read them.
			ClearTables();
			this.initialized = true;
			// The static week is shared by every component and is read directly as ScmCompe.week,
			// so resetting it here restarts the whole round.
			week = 0;
			// Rebuilds the groups, players, items (including their stage-0 copies), processes and
			// child links. setDemand and setDiviation below depend on the items' children lists.
			this.model.LoadRecords();
			this.item.setDemand();
			this.item.setDiviation();
			// Rebuilds the equipment per player from fixed type names. The asset list is only
			// emptied here; Capacity.TranslateOrdersNext creates the actual assets at the start of
			// each Simulation.
			this.asset.setDefaultAssets();
			// Creates one stock per player and item pairing and also empties the inventory
			// snapshots that point at the old stock objects.
			this.stock.setDefaultStocks();
			// Because week is 0 here, the requested capacities and unit counts are taken as they
			// are, with no limit on reductions.
			this.capacity.TranslateOrders();
			// Seeds the product stocks from the inventory order sheet and marks that quantity as
			// free stock.
			this.inventory.TranslateOrders();
			// Day -1 is written as day 0 in the sheet, giving a starting snapshot before the first
			// simulated day.
			this.inventoryPlan.StoreRecords(-1);
			this.capacity.ClearTable();
			this.inventory.ClearTable();
			redrawTitle();
			ShowMessage("初期化の実施");
			return null;
		}

		/// <summary>
		/// Draws this week's customer orders for every group and item. A demand figure is drawn
		/// around the forecast, then capped or floored by what the group's players purchased last
		/// week, and then split into up to five lots on distinct days of the week. Each lot
		/// quantity is drawn again around its lot size.
		/// </summary>
		private object GenerateOrders()
		{
			if (!this.initialized)
			{
				ShowMessage("初期化を実施してください。");
				return null;
			}
			// The check is on the sheet rows, not on the list, so a generated sheet blocks
			// regeneration until NextPeriod or Initialization clears it.
			if (this.salesOrder.Table.DataList.Count > 0)
			{
				ShowMessage("オーダーは生成済みです。");
				return null;
			}
			// Drops orders of the current and later weeks and keeps earlier ones, so a
			// regeneration replaces only this week's orders.
			this.salesOrder.RestartOrders();
			// Forecast columns are named by 1-based week numbers, so week 0 reads column "1".
			int weekNo = week + 1;
			foreach (PartyGroup.Element group in this.partyGroup.List)
			{
				foreach (Item.Element itm in this.model.item.List)
				{
					int purchased = 0;
					bool hasHistory = false;
					// History exists only from the third week on and only for stages 1 and 2. It
					// sums last week's purchase quantities of this item by players of this group.
					// hasHistory is set even when that sum is 0.
					if (week > 1 && itm.stage < 3)
					{
						foreach (PurchaseOrder.Element purchase in this.purchaseOrder.List)
						{
							if (purchase.item == itm && purchase.party.groupId == group.id && purchase.week == week - 1)
							{
								purchased += purchase.qty;
							}
						}
						hasHistory = true;
					}
					ContextData forecast = this.model.demandForecast.Table[itm.id];
					if (forecast == null)
					{
						throw new Exception("需要予測データを設定してください。");
					}
					double sigma = TalroRix.Contexer.Model.CastDouble(forecast["分散"]);
					double mean = TalroRix.Contexer.Model.CastDouble(forecast[weekNo.ToString()]);
					// The drawn demand is truncated to an int and is never negative, because
					// Ivnorm clamps at zero.
					int demand = (int)Ivnorm(mean, sigma);
					int total = 0;
					// Example with overCapacity 1.5: purchased 20 gives an upper bound of 30.
					int upper = (int)(purchased * overCapacity);
					// Case choice, traced. Purchased 40 with demand 30 gives 40. With history,
					// purchased 20 (upper 30) and demand 50 gives 30, because 30 is not below 25.
					// Purchased 10 (upper 15) and demand 50 gives 25, because 15 is below 50/2.
					// Without history the total is the demand.
					if (purchased > demand)
					{
						total = purchased;
					}
					else if (hasHistory && upper < demand)
					{
						if (upper < demand / 2)
						{
							total = demand / 2;
						}
						else
						{
							total = upper;
						}
					}
					else
					{
						total = demand;
					}
					// Lot size is a fifth of the total but at least the item's average order size.
					// For example, total 100 with sizeAve 30 gives lot 30 and count 3, and total
					// 100 with sizeAve 10 gives lot 20 and count 5.
					int lotSize = total / 5;
					if (lotSize < itm.sizeAve)
					{
						lotSize = itm.sizeAve;
					}
					// Guards the division when the lot size is zero, which happens when sizeAve is
					// 0 and the total is below 5.
					int count = lotSize == 0 ? 0 : total / lotSize;
					// At most five orders are made because each one needs a distinct day in 0..4.
					// Without this cap the loop that searches for a free day would never find one
					// once all five days were taken.
					if (count >= 5)
					{
						count = 5;
					}
					List<int> orderDays = new List<int>();
					for (int n = 0; n < count; n++)
					{
						int size = lotSize;
						// The last lot is cut down to whatever remains of the total.
						if (total < size)
						{
							size = total;
						}
						int day = random.Next(5);
						// Redraws until the day is unused, so no two orders for this group and
						// item fall on the same day.
						while (orderDays.Contains(day))
						{
							day = random.Next(5);
						}
						orderDays.Add(day);
						// A day is used up even when no order is made for it. Once the remaining
						// total reaches zero or goes below it, the later iterations create
						// nothing.
						if (size > 0)
						{
							// The lot quantity is drawn around the lot size with the item's
							// sizeDif spread. A draw rounding to 0 makes no order.
							double qtyVal = Ivnorm(size, itm.sizeDif);
							int qty = (int)qtyVal;
							if (qty > 0)
							{
								SalesOrder.Element order = new SalesOrder.Element();
								// The id is the list count at creation. Earlier-week orders stay
								// in the list, so ids keep counting up across weeks.
								order.id = this.salesOrder.List.Count.ToString();
								order.item = itm;
								order.isOpen = true;
								order.result = -1;
								order.qty = qty;
								// The order goes to the group's first player whose stage equals
								// the item's stage.
								order.party = this.model.party.getParty(group, itm.stage);
								order.day = day;
								order.week = week;
								// Destinations run from 1 to 4, matching the four location stocks
								// that Stock.setDefaultStock creates for stage-3 products. Lower
								// stages get no destination.
								int dest = random.Next(4) + 1;
								if (order.item.stage == 3)
								{
									order.destination = dest.ToString();
								}
								else
								{
									order.destination = null;
								}
								string type = Process.getCapacityProcessTypeByStage(order.item.stage);
								Process.Element proc = this.model.process.getProcess(type, order.item);
								// Lead time comes from the stage's capacity process and defaults
								// to 1 when no process is found.
								double leadtime = proc == null ? 1 : proc.leadtime;
								order.party.salesActuial += order.qty * order.item.price;
								order.party.capacityActuial += order.qty * order.item.load * leadtime;
								this.salesOrder.List.Add(order);
								// The remaining total is reduced by the unrounded-to-int draw, so
								// it can go negative and stop further lots.
								total -= (int)qtyVal;
							}
						}
					}
				}
			}
			// Writes only this week's orders to the sheet. The production and purchase sheets are
			// then emptied so players can enter this week's plans against the new orders.
			this.salesOrder.StoreRecords();
			this.productionOrder.ClearTable();
			this.purchaseOrder.ClearTable();
			RedrawData();
			ShowMessage("受注オーダの生成");
			return null;
		}

		/// <summary>
		/// Simulates the current week day by day. It first undoes any earlier run of this same
		/// week, so it can be repeated after players edit their sheets. It then reloads the
		/// purchase and production sheets and rebuilds assets from the pending equipment settings,
		/// runs the five-day loop, writes the result sheets, and posts the weekly costs.
		/// </summary>
		private object Simulation()
		{
			if (!this.initialized)
			{
				ShowMessage("初期化を実施してください。");
				return null;
			}
			if (!this.salesOrder.isOrderGenerated)
			{
				ShowMessage("受注オーダを生成してください。");
				return null;
			}
			setCursor("WaitCursor");
			// Restores stocks to their start-of-week values, drops this week's snapshots and
			// account entries, and reopens sales orders shipped this week, so a repeated run
			// starts from the same state.
			ClearResults();
			this.purchaseOrder.LoadRecords();
			this.productionOrder.LoadRecords();
			// Replaces every asset with new ones, which puts the capacity requested on the sheet
			// into effect for this week.
			this.capacity.TranslateOrdersNext();
			ProgressStart(days);
			for (int day = 0; day < days; day++)
			{
				ProgressAdd();
				// Within a day, arrivals are added to change first. Allocation and shipping check
				// value plus change, so goods arriving today can be used today.
				this.account.addPurchasedInventory(day);
				// Recomputes each asset's load from production already running before new
				// production is allocated against the remaining room.
				this.productionOrder.addProductionCapacity(day);
				this.productionOrder.allocAssetToProduction(day);
				this.productionOrder.addProductionInventory(day);
				// Shipping comes after production output so finished goods of the same day can be
				// shipped.
				this.account.setSalesOrderResults(day);
				this.account.calcTransferCost(day);
				// Snapshots are taken before setStockNext, so they show both the settled value and
				// today's change.
				this.inventoryPlan.StoreRecords(day);
				this.capacityPlan.StoreRecords(day);
				this.capacity.saveCapacity(day);
				this.inventory.saveInventory(day);
				// Zeroes asset loads, then folds each stock's change into its value for the next
				// day.
				this.asset.setAssetNext();
				this.stock.setStockNext();
			}
			ProgressEnd();
			this.shippingRecord.StoreRecords();
			this.operationRecord.StoreRecords();
			this.capacityPlan.RedrawRecords();
			this.inventoryPlan.RedrawRecords();
			this.weekTable.SelectCurrent();
			// Cost steps run after the loop and read the whole week's snapshots. calcAssetIdleCost
			// reuses asset values as accumulators, so the daily loads are gone afterwards.
			this.account.calcPurchasedCost();
			this.account.calcInventoryCost();
			this.account.calcAssetIdleCost();
			this.account.calcPastDuePenalty();
			this.account.calcFinalInventoryCost();
			// Rebuilds the 評価指標計算 sheet from every account entry, including those of earlier
			// weeks.
			this.account.StoreRecords();
			setCursor("Default");
			RedrawData();
			ShowMessage("シミュレーションの実施");
			return null;
		}

		/// <summary>
		/// Closes the week and advances to the next one. It requires that this week's orders exist
		/// and that Simulation has posted at least one account entry for the week. In the last week
		/// it only reports the end of the round.
		/// </summary>
		private object NextPeriod()
		{
			if (!this.initialized)
			{
				ShowMessage("初期化を実施してください。");
				return null;
			}
			if (!this.salesOrder.isOrderGenerated)
			{
				ShowMessage("最初にオーダ生成を実施してください。");
				return null;
			}
			if (!this.account.isSimulationResulted)
			{
				ShowMessage("シミュレーションを実施してください。");
				return null;
			}
			// With finalWeek 10, weeks run from 0 to 9, and NextPeriod stops advancing once week
			// reaches 9.
			if (week >= finalWeek - 1)
			{
				ShowMessage("ラウンドは終了しました。");
				return true;
			}
			// The week is advanced before the capacity sheet is read, so reductions are now
			// limited by the per-week cut rule in Capacity.TranslateOrders.
			week++;
			this.capacity.TranslateOrders();
			this.capacity.ClearTable();
			// Saves the current stock values as the baseline that a repeated Simulation of the new
			// week restores.
			this.stock.SaveInitStock();
			ClearTables();
			redrawTitle();
			RedrawData();
			ShowMessage("次期繰り越し処理を実施しました。");
			return null;
		}

		// 今週のシミュレーション結果を消す
		private void ClearResults()
		{
			// Drops this week's account entries and keeps earlier weeks, which StoreRecords still
			// writes.
			this.account.ClearResults(week);
			this.salesOrder.ClearResults(week);
			this.capacity.ClearResults(week);
			// Also restores each stock's value to its saved baseline before this week's inventory
			// snapshots are dropped.
			this.inventory.ClearResults(week);
			this.inventoryPlan.ClearTable();
			this.capacityPlan.ClearTable();
			// Zeroes only salesActuial. capacityActuial, which GenerateOrders accumulates, is left
			// as it is.
			this.party.ClearResults();
		}

		//==============================================================================
		// コンポーネント
		//==============================================================================
		public class Model
		{
			public Project database;

			public PartyGroup partyGroup;
			public Party party;

			public Item item;
			public Equipment equipment;
			public Process process;
			public Stock stock;
			public Asset asset;

			public ChildItem childItem;

			public SalesOrder salesOrder;
			public PurchaseOrder purchaseOrder;
			public ProductionOrder productionOrder;
			public Inventory inventory;
			public Capacity capacity;
			public Account account;

            public DemandForecast demandForecast;
            public WeekTable weekTable;

            public PartyGroup.Element getPartyGroup(string id)
			{
				return this.partyGroup.getGroup(id);
			}

			public Party.Element getParty(string id)
			{
				return this.party.getParty(id);
			}

			public Item.Element getItem(string id)
			{
				return this.item.getItem(id);
			}

			public Equipment.Element getEquipment(Party.Element party, string id)
			{
				return this.equipment.getEquipment(party, id);
			}

			public Process.Element getProcess(Item.Element item, string id)
			{
				// Note the argument swap: the process component takes the category first and the
				// item second.
				return this.process.getProcess(id, item);
			}

			public Stock.Element getStock(Party.Element party, Item.Element item)
			{
				// The two-argument form finds a material stock (sell below zero); the overload
				// with a destination finds a product stock.
				return this.stock.getStockMaterial(party, item);
			}

			public Stock.Element getStock(Party.Element party, Item.Element item, string destination)
			{
				return this.stock.getStockProduct(party, item, destination);
			}

			/// <summary>
			/// Items must be loaded before processes and child links, because both resolve item ids
			/// through getItem. Equipment is not read here; Asset.setDefaultAssets builds it.
			/// </summary>
			public void LoadRecords()
			{
				this.partyGroup.LoadRecords();
				this.party.readTable();
				this.item.LoadRecords();
                this.process.LoadRecords();
				this.childItem.LoadRecords();
			}
		}

		/// <summary>
		/// Player groups read from the グループ sheet. Orders are generated per group, and players are
		/// found through their group id.
		/// </summary>
		public class PartyGroup
		{
			public class Element
			{
				public string id;
				public decimal sales;
			}

			public Context Table;
			public List<Element> List;
			private Model model;
			public static string title = "グループ";

			/// <summary>
			/// Throws when the sheet is missing, which aborts Initialization through Invoke's
			/// catch.
			/// </summary>
			public void Initialize(Model model)
			{
				this.model = model;
				this.Table = model.database.GetContext(title);
				if (this.Table == null)
				{
					throw new Exception(title + "シートの設定がありません。");
				}
				this.List = new List<Element>();
			}

			/// <summary>
			/// Linear search returning the first group with an equal id, or null.
			/// </summary>
			public Element getGroup(string id)
			{
				foreach (Element element in this.List)
				{
					if (element.id == id)
					{
						return element;
					}
				}
				return null;
			}

			public void LoadRecords()
			{
				if (this.Table == null)
				{
					return;
				}
				this.List.Clear();
				foreach (ContextData data in this.Table.DataList)
				{
					Element element = new Element();
					element.id = TalroRix.Contexer.Model.CastString(data["ＩＤ"]);
					// Sales starts at zero for each load; nothing shown here adds to it.
					element.sales = new Decimal(0);
					this.List.Add(element);
				}
			}
		}

		/// <summary>
		/// Players read from the プレイヤー sheet. Each belongs to a group and works at one stage. Sales
		/// and capacity tallies are kept on the element for GenerateOrders, shipping and penalties.
		/// </summary>
		public class Party
		{
			public class Element
			{
				public string id;
				public string groupId;
				public int stage;
                public double sales;
                public double penalty;
				public double capacityActuial;
				public double salesActuial;
            }

            public Context Table;
			public List<Element> List;
            private Model model;
            public static int seqCnt;
            public static int seqEnd;

            public void Initialize(Model model)
			{
				this.model = model;
                this.Table = model.database.GetContext("プレイヤー");
				if (this.Table == null)
				{
					throw new Exception("プレイヤーシートの設定がありません。");
				}
				this.List = new List<Element>();
			}

			/// <summary>
			/// Zeroes the sales field of every player.
			/// </summary>
			public void setSalesOrderTarget()
			{
                foreach (var element in this.List)
                {
                    element.sales = 0;
                }
			}

            public void ClearResults()
            {
                foreach (var element in this.List)
                {
                    element.salesActuial = 0;
                }
            }

			/// <summary>
			/// Rebuilds the player list from the sheet. Players are new objects on each call, so
			/// stocks, equipment and orders built earlier must be rebuilt afterwards, which
			/// Initialization does.
			/// </summary>
			internal void readTable()
			{
                if (this.Table == null)
                {
                    return;
                }
				List.Clear();

				foreach (ContextData data in Table.DataList)
				{
                    Element element = new Element();
					element.id = TalroRix.Contexer.Model.CastString(data["プレイヤーＩＤ"]);
					element.groupId = TalroRix.Contexer.Model.CastString(data["グループＩＤ"]);
					element.stage = TalroRix.Contexer.Model.CastInt(data["ステージ"]);
					List.Add(element);
				}
			}

			public Element getParty(String name)
			{
				foreach (Element e in List)
				{
					if (e.id == name)
					{
						return e;
					}
				}
				return null;
			}

			/// <summary>
			/// Returns the first player of the group at the given stage, or null when the group has
			/// nobody at that stage.
			/// </summary>
			public Element getParty(PartyGroup.Element group, int stage)
			{
				foreach (Element element in List)
				{
					if (element.groupId == group.id && element.stage == stage)
					{
						return element;
					}
				}
				return null;
			}
		}

		/// <summary>
		/// Item master. Loading also adds a stage-0 copy of each stage-1 item, priced at that
		/// item's purchase cost, which stage-1 players hold as material. setDemand and setDiviation
		/// push product demand and spread down the child links into the 需要予測 sheet.
		/// </summary>
		public class Item
		{
			public class Element
			{
				public string id;
				public int stage;
				public double price;
				public double cost;
				public double load;
				public string equipment;
				public int sizeAve;
				public double sizeDif;
				public double demand;
				public double variance;

                /// <summary>
                /// Filled by ChildItem.LoadRecords. A fresh list comes with each new element, so
                /// reloading items drops old child links.
                /// </summary>
                public List<ChildItem.Element> children = new List<ChildItem.Element>();
            }

			internal Context Table;
            internal List<Element> List;
            private Model model;

            public void Initialize(Model model)
			{
				this.model = model;
				Table = model.database.GetContext("品目マスタ");
				if (Table == null)
				{
					throw new Exception("品目マスタシートの設定がありません。");
				}
				List = new List<Element>();
			}
			public Element getItem(String name)
			{
				foreach (Element element in List)
				{
					if (element.id == name)
					{
						return element;
					}
				}
				return null;
			}

			public void LoadRecords()
			{
                if (this.Table == null)
                {
                    return;
                }
                List.Clear();

				foreach (ContextData data in Table.DataList)
				{
					Element element = new Element();
					element.id = TalroRix.Contexer.Model.CastString(data["品目"]);
					element.price = TalroRix.Contexer.Model.CastDouble(data["販売価格"]);
					element.cost = TalroRix.Contexer.Model.CastDouble(data["購入価格"]);
					element.equipment = TalroRix.Contexer.Model.CastString(data["指定設備"]);
					element.load = TalroRix.Contexer.Model.CastDouble(data["必要工数"]);
					element.sizeAve = TalroRix.Contexer.Model.CastInt(data["注文サイズ"]);
					element.sizeDif = TalroRix.Contexer.Model.CastDouble(data["注文偏差"]);
					// Stage comes from the id's leading character, so "3A" is a product, "2A" an
					// assembly and "1A" a part.
					element.stage = StageVal(element.id);
					List.Add(element);
				}

				// Copies are collected in a separate list and added after the loop, because adding
				// to List during its own foreach would throw InvalidOperationException.
				List<Element> copy = new List<Element>();
                foreach (Element element in this.List)
                {
                    string id = element.id;
                    if (element.stage == 1)
                    {
                        if (id.Length > 1)
                        {
                            // Example: "1B" gets the copy "MB". A one-character id keeps its id,
                            // so getItem would still find the stage-1 original first.
                            id = "M" + id.Substring(1);
                        }
                        Element newEle = new Element();
                        newEle.id = id;
                        // The copy's selling price is the original's purchase cost, so material
                        // stocks of stage-1 players are valued at cost.
                        newEle.price = element.cost;
                        newEle.stage = 0;
                        copy.Add(newEle);
                    }
                }
				List.AddRange(copy);
			}

			public void setDemand()
			{
				// The local week is a forecast column from 1 to 10, not the game week. For each
				// column all demands are recomputed from zero before being written.
				for (int week = 1; week <= 10; week++)
				{
					foreach (Element element in List)
					{
						element.demand = 0;
					}
					foreach (Element element in List)
					{
						// Products take their demand from the forecast and pass qty times demand
						// to each child. Example: product demand 100 with child qty 2 gives the
						// child 200.
						if (element.stage == 3)
						{
							ContextData dmdFcst = model.demandForecast.Table[element.id];
							if (dmdFcst == null)
							{
								throw new Exception("需要予測データを設定してください。");
							}
							element.demand = TalroRix.Contexer.Model.CastDouble(dmdFcst[week.ToString()]);
							foreach (ChildItem.Element childItem in element.children)
							{
								Item.Element chd = getItem(childItem.id);
								if (chd != null)
								{
									chd.demand += childItem.qty * element.demand;
								}
							}
						}
					}
					// Stage 2 is handled after stage 3, so assemblies already hold their full
					// demand before passing it on to their parts. Stage-1 items do not pass demand
					// on, so the stage-0 copies stay at zero.
					foreach (Element element in List)
					{
						if (element.stage == 2)
						{
							foreach (ChildItem.Element childItem in element.children)
							{
								Item.Element chd = getItem(childItem.id);
								if (chd != null)
								{
									chd.demand += childItem.qty * element.demand;
								}
							}
						}
					}

					// Writes every item's truncated demand into this week's column.
					model.demandForecast.SetDemands(week);
				}
			}

			/// <summary>
			/// Sums spread the same way as demand, but on squared values. Example: product 分散 10
			/// gives variance 100, a child with qty 2 gets 200, and the sheet then shows (int)√200
			/// = 14.
			/// </summary>
			public void setDiviation()
			{
                foreach (Element element in List)
                {
                    element.variance = 0;
                }
				foreach (Element element in List)
				{
					if (element.stage == 3)
					{
						var dmdFcst = model.demandForecast.Table[element.id];
						if (dmdFcst == null)
						{
							throw new Exception("需要予測データを設定してください。");
						}
						element.variance = TalroRix.Contexer.Model.CastDouble(dmdFcst["分散"]);
						// The sheet value is squared here and square-rooted by SetDiviation, so a
						// product's own 分散 comes back truncated, for example 10.5 becomes 10.
						element.variance = element.variance * element.variance;
						foreach (ChildItem.Element childItem in element.children)
						{
							Item.Element chd = this.getItem(childItem.id);
							if (chd != null)
							{
								chd.variance += childItem.qty * element.variance;
							}
						}
					}
				}
				foreach (Element element in List)
				{
					if (element.stage == 2)
					{
						foreach (ChildItem.Element childItem in element.children)
						{
							Item.Element chd = this.getItem(childItem.id);
							if (chd != null)
							{
								chd.variance += childItem.qty * element.variance;
							}
						}
					}
				}

				model.demandForecast.SetDiviation();
			}

		}

		/// <summary>
		/// Equipment per player and type. quantity and capacity are in effect this week, while
		/// quantityNext and capacityNext hold the requested values that TranslateOrdersNext applies
		/// at the next Simulation. Assets are created per unit from these.
		/// </summary>
		public class Equipment
		{
            public class Element
            {
                public string id;
                public int stage;
                public string type;
                public int quantity;
                public double capacity;
                public int quantityNext;
                public double capacityNext;
                public double idleCost;
                public Party.Element party;
                public double lotsizeAve;
            }

            internal Context Table;
			internal List<Element> List;
			private Model model;

			public void Initialize(Model model)
			{
				this.model = model;
				Table = model.database.GetContext("設備マスタ");
				if (Table == null)
				{
					throw new Exception("設備マスタシートの設定がありません。");
				}
				List = new List<Element>();
			}

			public Element getEquipment(Party.Element party, string eqKey)
			{
				foreach (Element element in List)
				{
					if (element.party == party && element.type == eqKey)
					{
						return element;
					}
				}
				return null;
			}

			/// <summary>
			/// Creates at most one equipment per player and type, and only when the type's stage
			/// equals the player's stage. Without a row in the 設備マスタ sheet it keeps capacity 1 and
			/// idle cost 0.
			/// </summary>
			public void setDefaultEquipment(Party.Element party, string keyId)
			{
				int stageVal = StageVal(keyId);
				if (stageVal != party.stage)
				{
					return;
				}

				Element equipment = this.getEquipment(party, keyId);
				if (equipment == null)
				{
					equipment = new Element();
					// The id is the list count. CapacityPlan matches assets to equipment by this
					// id.
					equipment.id = List.Count.ToString();
					equipment.party = party;
					equipment.type = keyId;
					equipment.stage = stageVal;
					equipment.quantity = 1;
					equipment.capacity = 1;
					equipment.quantityNext = equipment.quantity;
					// The average lot size of processes in the category mapped from this type.
					equipment.lotsizeAve = model.process.getProcessLotsize(keyId);

					ContextData eqData = this.Table[keyId];
					if (eqData != null)
					{
						equipment.idleCost = TalroRix.Contexer.Model.CastDouble(eqData["アイドル費係数"]);
						// Capacity from the sheet replaces the default of 1 before capacityNext
						// copies it.
						equipment.capacity = TalroRix.Contexer.Model.CastDouble(eqData["能力"]);
					}
					equipment.capacityNext = equipment.capacity;
					List.Add(equipment);
				}
			}

		}

		/// <summary>
		/// Process master keyed by category and item. It supplies lead time, fixed cost and lot
		/// size to production, purchasing, transport costing and order generation.
		/// </summary>
		public class Process
		{
			public class Element
			{
				public string id;
				public int stage;
				public string category;
				public Item.Element item;
				public int leadtime;
				public double fixedCost;
                public int lotsize;
            }

            internal Context Table;
            internal List<Element> List;
			private Model model;

			public void Initialize(Model model)
			{
				this.model = model;
				this.Table = model.database.GetContext("工程マスタ");
				if (this.Table == null)
				{
					throw new Exception("工程マスタシートの設定がありません。");
				}
				this.List = new List<Element>();
			}

			/// <summary>
			/// No null check is needed here because Initialize throws when the sheet is missing.
			/// </summary>
			public void LoadRecords()
			{
				this.List.Clear();

				foreach (ContextData data in this.Table.DataList)
				{
					Element element = new Element();
					element.id = TalroRix.Contexer.Model.CastString(data["ID"]);
					element.category = TalroRix.Contexer.Model.CastString(data["工程"]);
					// Item ids are resolved when loading, so Item.LoadRecords must run first;
					// unknown ids give a null item that getProcess never matches to a real item.
					element.item = model.getItem(TalroRix.Contexer.Model.CastString(data["品目"]));
					element.leadtime = TalroRix.Contexer.Model.CastInt(data["リードタイム"]);
					element.fixedCost = TalroRix.Contexer.Model.CastDouble(data["固定費"]);
                    element.lotsize = TalroRix.Contexer.Model.CastInt(data["ロットサイズ"]);
                    element.stage = StageVal(element.category);
					List.Add(element);
				}

            }

			/// <summary>
			/// Averages the positive lot sizes of processes in the category mapped from an
			/// equipment type. Example: lots 10, 20 and 0 under 生産工程 give 15. With no positive lot
			/// it returns 0.
			/// </summary>
			public double getProcessLotsize(string keyId)
			{
				// Types that getProcessType does not list map to an empty category, which matches
				// only processes with an empty category.
				string type = getProcessType(keyId);

				double lotAve = 0;
				int lotCnt = 0;
                foreach (var process in this.List)
                {
                    if (process.category == type && process.lotsize > 0)
                    {
                        lotAve += process.lotsize;
                        lotCnt++;
                    }
                }
				if (lotCnt != 0)
				{
					lotAve = lotAve / ((double)lotCnt);
					return lotAve;
				}

                return 0;
			}

			/// <summary>
			/// Returns the first process of the category. Transport categories ignore the item, so
			/// any truck process of that kind serves; other categories need the same item object.
			/// </summary>
			public Element getProcess(string type, Item.Element item)
			{
				foreach (Element element in List)
				{
					if (element.category == type)
					{
						if (type == "輸送Ａ" || type == "輸送Ｂ" || type == "輸送Ｃ")
						{
							return element;
						}
                        if (element.item == item)
                        {
                            return element;
                        }
                    }
				}
				return null;
			}

			/// <summary>
			/// Same matching as getProcess, after turning an equipment type into its category.
			/// </summary>
			public Element getProcessByEquipment(string keyId, Item.Element item)
			{
				string type = getProcessType(keyId);

				foreach (Element element in List)
				{
					if (element.category == type)
					{
						if (type == "輸送Ａ" || type == "輸送Ｂ" || type == "輸送Ｃ")
						{
							return element;
						}
                        if (element.item == item)
                        {
                            return element;
                        }
                    }
				}
				return null;
			}

            /// <summary>
            /// Stage 3 always maps to the first transport category. Stages outside 1 to 3 give an
            /// empty string.
            /// </summary>
            public static string getCapacityProcessTypeByStage(int stage)
            {
                if (stage == 1) return "仕上工程";
                if (stage == 2) return "生産工程";
                if (stage == 3) return "輸送Ａ";
                return "";
            }

            public static string getProcessType(string eqType)
			{
				if (eqType == "仕上ライン") return "仕上工程";
				if (eqType == "ラインＡ") return "生産工程";
				if (eqType == "ラインＢ") return "生産工程";
				if (eqType == "トラックＡ") return "輸送Ａ";
				if (eqType == "トラックＢ") return "輸送Ｂ";
				if (eqType == "トラックＣ") return "輸送Ｃ";
				return "";
			}


		}

		/// <summary>
		/// Holds per-player stock of products (sell 1) and materials (sell -1). value is the
		/// settled quantity and change is the day's pending movement, which setStockNext folds in.
		/// iniValue is the week's starting point, and freeStock is the seeded quantity that
		/// shipping uses up first.
		/// </summary>
		public class Stock
		{
			public class Element
			{
				public Item.Element item;
                public Party.Element party;
				public string location;
				public double price;
				public double sell;
				public double value;
				public double change;
				public double cost;
                public double iniValue;
                public double freeStock;
            }

            internal List<Element> List;
			private Model model;

			public void Initialize(Model model)
			{
				this.model = model;
				this.List = new List<Element>();
			}

			/// <summary>
			/// Ignores sell, so it returns whichever stock of the pair was created first.
			/// </summary>
			public Element getStock(Party.Element party, Item.Element item)
			{
				foreach (Element element in List)
				{
					if (element.item == item && element.party == party)
					{
						return element;
					}
				}
				return null;
			}

            public Element getStockMaterial(Party.Element party, Item.Element item)
            {
                foreach (Element element in List)
                {
                    if (element.item == item && element.party == party && element.sell < 0)
                    {
                        return element;
                    }
                }
                return null;
            }

            /// <summary>
            /// A null or empty destination returns the first product stock of the pair. Otherwise
            /// only a stock whose location is equal matches, so products below stage 3, which have
            /// no location, are found only without a destination.
            /// </summary>
            public Element getStockProduct(Party.Element party, Item.Element item, string destination)
            {
                foreach (Element element in this.List)
                {
                    if (element.item == item && element.party == party && element.sell > 0)
                    {
                        if (destination == null || destination.Length == 0)
                        {
                            return element;
                        }
                        if (destination.Length > 0 && destination == element.location)
                        {
                            return element;
                        }
                    }
                }
                return null;
            }

            public void setDefaultStocks()
			{
				// The inventory snapshots are cleared too, because they refer to the stock objects
				// being thrown away.
				this.model.stock.List.Clear();
                this.model.inventory.List.Clear();
				foreach (var party in this.model.party.List)
				{
					foreach (Item.Element item in this.model.item.List)
					{
						this.model.stock.setDefaultStock(party, item);
					}
				}
            }

			public void setDefaultStock(Party.Element party, Item.Element item)
			{
				// Items of the player's own stage become products; stage-3 players get one stock
				// per destination 1 to 4. Items one stage lower become materials, so stage-1
				// players hold the stage-0 copies. Any other item gets no stock.
				if (item.stage == party.stage)
				{
					if (party.stage == 3)
					{
						for (int i = 1; i <= 4; i++)
						{
							Element stock = new Element();
							stock.item = item;
							stock.party = party;
							stock.price = item.price;
							stock.sell = 1;
							stock.location = i.ToString();
							List.Add(stock);
						}
					}
					else
					{
						Element stock = new Element();
						stock.item = item;
						stock.party = party;
						stock.price = item.price;
						stock.sell = 1;
						List.Add(stock);
					}
				}
				else if (item.stage == party.stage - 1)
				{
					Element stock = new Element();
					stock.item = item;
					stock.party = party;
					stock.price = item.price;
					stock.sell = -1;
					List.Add(stock);
				}
			}

			public void SaveInitStock()
			{
				foreach (Element stock in List)
				{
					// Called by NextPeriod; ClearResults restores these values when a week is
					// simulated again.
					stock.iniValue = stock.value;
				}
			}

			public void setStockNext()
			{
				foreach (Element stock in List)
				{
					// Example: value 50 with change -20 becomes 30 for the next day, and change
					// restarts at 0.
					stock.value = stock.value + stock.change;
					stock.change = 0;
				}
			}

			public void ClearResults()
			{
				foreach (Element stock in List)
				{
					stock.value = stock.iniValue;
					stock.change = 0;
				}
			}
        }

		/// <summary>
		/// One asset per equipment unit, numbered from 0 within its equipment. value is the load
		/// booked for the current day, and destination binds a unit to one destination per day.
		/// </summary>
		public class Asset
		{
			public class Element
			{
				public string id;
                public int no;
                public string destination;
                public Equipment.Element equipment;
				public double value;
			}

			public List<Element> List;
			private Model model;

			public void Initialize(Model model)
			{
				this.model = model;
				List = new List<Element>();
			}

			/// <summary>
			/// Matches by player, type and unit number; returns null when the unit does not exist,
			/// for example before the first Simulation creates assets.
			/// </summary>
			public Element getAsset(Party.Element party, string keyId, int no)
			{
                foreach (Element element in List)
				{
					if (element.equipment.party == party && element.equipment.type == keyId && element.no == no)
					{
						return element;
					}
				}
				return null;
			}

			public int getNumOfAsset(Equipment.Element type)
			{
				int num = 0;
				foreach (Element asset in List)
				{
					if (asset.equipment == type)
					{
						num++;
					}
				}
				return num;
			}


			public void setAssetNext()
			{
				foreach (Element asset in List)
				{
					asset.value = 0;
				}
			}

            public void ClearResults()
            {
                foreach (Element asset in this.List)
                {
                    asset.value = 0;
                    asset.destination = null;
                }
            }

            /// <summary>
            /// Despite its name, this builds the equipment for every player from fixed type names
            /// by stage; any stage other than 1 or 2 is given the three truck types.
            /// </summary>
            public void setDefaultAssets()
			{
				model.equipment.List.Clear();
				model.asset.List.Clear();
				foreach (Party.Element party in model.party.List)
				{
					if (party.stage == 1)
					{
                        model.equipment.setDefaultEquipment(party, "加工ライン");
                        model.equipment.setDefaultEquipment(party, "仕上ライン");
                    }
					else if (party.stage == 2)
					{
                        model.equipment.setDefaultEquipment(party, "ラインＡ");
                        model.equipment.setDefaultEquipment(party, "ラインＢ");
					}
					else
					{
                        model.equipment.setDefaultEquipment(party, "トラックＡ");
                        model.equipment.setDefaultEquipment(party, "トラックＢ");
                        model.equipment.setDefaultEquipment(party, "トラックＣ");
                    }
				}
			}

			/// <summary>
			/// Lists the units a production order may use. Stage 1 uses only finishing-line units.
			/// Stage 2 filters by type when one is given. Stage 3 filters by type and unit number,
			/// by type only, or not at all. A number of 0 never filters. Example: stage 3 with
			/// "トラックＢ" and 0 returns every トラックＢ unit.
			/// </summary>
			public List<Element> getAssetCandidates(Party.Element party, string keyId, int no)
            {
                List<Element> result = new List<Element>();
                foreach (var element in this.List)
                {
                    if (element.equipment.party == party)
                    {
                        if (party.stage == 1)
                        {
                            if (element.equipment.type == "仕上ライン")
                            {
                                if (no > 0)
                                {
                                    if (element.equipment.type == "仕上ライン" && element.no == no)
                                    {
                                        result.Add(element);
                                    }
                                }
                                else
                                {
                                    result.Add(element);
                                }
                            }
                        }
                        if (party.stage == 2)
                        {
                            if (keyId != null && keyId.Length > 0)
                            {
                                if (element.equipment.type == keyId)
                                {
                                    result.Add(element);
                                }
                            }
                            else
                            {
                                result.Add(element);
                            }
                        }
                        if (party.stage == 3)
                        {
                            if (no > 0)
                            {
                                if (element.equipment.type == keyId && element.no == no)
                                {
                                    result.Add(element);
                                }
                            }
                            else if (keyId != null && keyId.Length > 0)
                            {
                                if (element.equipment.type == keyId)
                                {
                                    result.Add(element);
                                }
                            }
                            else
                            {
                                result.Add(element);
                            }
                        }
                    }
                }
                return result;
            }

        }

		/// <summary>
		/// Bill of materials from the 品目構成 sheet, stored on each parent item. Two implicit links
		/// are added: every stage-1 item uses one of its "M" copy, and every stage-3 item uses one
		/// of its "2" counterpart.
		/// </summary>
		public class ChildItem
		{
			public class Element
			{
				public string id;
				public double qty;
			}
			public Context Table;
            private Model model;

            public void Initialize(Model model)
			{
				this.model = model;
                this.Table = model.database.GetContext("品目構成");
				if (this.Table == null)
				{
					throw new Exception("品目構成シートの設定がありません。");
				}
			}
			/// <summary>
			/// Links are appended to the items' own lists, so this must follow a fresh
			/// Item.LoadRecords or the links would be added twice.
			/// </summary>
			public void LoadRecords()
			{
				foreach (ContextData data in Table.DataList)
				{
					string id = (string)data["品目"];
					string cid = (string)data["構成品目"];
					int qty = TalroRix.Contexer.Model.CastInt(data["構成数"]);

					Item.Element item = model.getItem(id);
					// Rows whose parent item is unknown are skipped. Unknown child ids are kept
					// here, and isMaterialEnough later ignores them.
					if (item != null)
					{
						Element child = new Element();
						child.id = cid;
						child.qty = qty;
						item.children.Add(child);
					}
				}
				foreach (Item.Element element in model.item.List)
				{
					string id = element.id;
					if (element.stage == 1)
					{
						if (id.Length > 1)
						{
							id = "M" + id.Substring(1);
						}
					}
					else if (element.stage == 3)
					{
						if (id.Length > 1)
						{
							// Example: "3A" gets child "2A" with qty 1 and "1B" gets child "MB".
							// Stage-0 and stage-2 items get no implicit link.
							id = "2" + id.Substring(1);
						}
					}
					else
					{
						continue;
					}

					Element child = new Element();
					child.id = id;
					child.qty = 1;
					element.children.Add(child);
				}
			}
		}

		/// <summary>
		/// Customer orders. The list keeps every week's orders. result is the shipping day counted
		/// from the start of the order's week, and resultWeek is the game week in which the order
		/// shipped.
		/// </summary>
		public class SalesOrder
		{
			public class Element : IComparable
			{
				public string id;
				public Item.Element item;
				public int day;
				public int week;
				public int qty;
				public string destination;
				public Party.Element party;
                public bool isOpen;

                public int result = -1; // 出荷可能時点 -1:未出荷
                public int resultWeek = -1; // 実績した週

                /// <summary>
                /// Orders by week and then by day, both ascending, so setSalesOrderResults ships
                /// older orders first. A non-Element argument throws InvalidCastException.
                /// </summary>
                public int CompareTo(Object other)
                {
                    Element e = (Element)other;
                    int cmp = this.week - e.week;
                    if (cmp != 0) return cmp;
                    cmp = this.day - e.day;
                    return cmp;
                }
            }

            public Context Table;
			public List<Element> List;
			private Model model;

			public void Initialize(Model model)
			{
				this.model = model;
				Table = model.database.GetContext("受注オーダ");
				if (Table == null)
				{
					throw new Exception("受注オーダシートの設定がありません。");
				}
				List = new List<Element>();
			}
			public void ClearTable()
			{
				Table.ClearAllData();
			}
			public Element GetData(string id)
			{
				foreach (Element element in this.List)
				{
					if (element.id == id)
					{
						return element;
					}
				}
				return null;
			}

			/// <summary>
			/// Selects open current-week orders that have no player and returns them in the order
			/// of random keys.
			/// </summary>
			public List<Element> SortSalesOrders()
			{
				SortedList<double, Element> result = new SortedList<double, Element>();
				foreach (Element element in List)
				{
					if (element.party == null && element.isOpen && element.week == week)
					{
						double rand = random.NextDouble();
						while (result.ContainsKey(rand)) ;
						result.Add(rand, element);
					}
				}
				List<Element> copy = new List<Element>();
				foreach (Element element in result.Values)
				{
					copy.Add(element);
				}
				return copy;
			}

			/// <summary>
			/// Reopens only orders shipped in the given week; orders shipped in earlier weeks keep
			/// their results.
			/// </summary>
			public void ClearResults(int week)
			{
				foreach (Element element in this.List)
				{
					if (element.resultWeek == week)
					{
                        element.resultWeek = -1;
                        element.result = -1; // 出荷可能時点 -1:未出荷
                        element.isOpen = true;
                    }
				}
			}

            /// <summary>
            /// True once any order of the current week exists. Simulation and NextPeriod use it as
            /// their guard.
            /// </summary>
            public bool isOrderGenerated
            {
                get {
                    foreach (var order in List)
                    {
                        if (order.week == ScmCompe.week)
                        {
                            return true;
                        }
                    }
                    return false;
                }
            }

            public void RestartOrders()
            {
				List<Element> copy = new List<Element>();
                foreach (var order in this.List)
                {
                    if (order.week < ScmCompe.week)
                    {
                        copy.Add(order);
                    }
                }
                this.List = copy;
            }

            /// <summary>
            /// Writes only current-week orders, with the day shown 1-based. An order without a
            /// player would throw at the プレイヤー column.
            /// </summary>
            public void StoreRecords()
            {
                this.Table.ClearAllData();
                foreach (var order in this.List)
                {
                    if (order.week == ScmCompe.week)
                    {
                        ContextData rec = this.Table.AddData();
                        rec.SetKeyValue(order.id);
                        rec["品目"] = order.item.id;
                        rec["日"] = order.day + 1;
                        rec["数量"] = order.qty;
                        rec["輸送先"] = order.destination;
                        rec["プレイヤー"] = order.party.id;
                    }
                }
            }
        }

		/// <summary>
		/// Purchase orders entered by players on the 購買オーダ sheet. Entries of earlier weeks are kept
		/// so that deliveries with long lead times still arrive in later weeks.
		/// </summary>
		public class PurchaseOrder
		{
			public class Element
			{
				public string id;
				public Item.Element item;
				public int day;
				public int week;
				public int qty;
				public Party.Element party;
                public bool isOpen;
            }
			internal Context Table;
            internal List<Element> List;
			private Model model;

			public void Initialize(Model model)
			{
				this.model = model;
                this.Table = model.database.GetContext("購買オーダ");
				if (this.Table == null)
				{
					throw new Exception("購買オーダシートの設定がありません。");
				}
				this.List = new List<Element>();
			}

			public void ClearTable()
			{
				Table.ClearAllData();
			}

			public Element getPurchaseOrder(string id)
			{
				foreach (Element order in this.List)
				{
					if (order.id == id)
					{
						return order;
					}
				}
				return null;
			}

			/// <summary>
			/// Drops current-week entries, then reads the sheet again. Day is converted to 0-based,
			/// and every row is stamped with the current week. Rows with an unknown item or player
			/// are dropped.
			/// </summary>
			public void LoadRecords()
			{
                this.removeOnetimeOrder();

				foreach (ContextData data in this.Table.DataList)
				{
					string id = TalroRix.Contexer.Model.CastString(data["ＩＤ"]);
					PurchaseOrder.Element order = getPurchaseOrder(id);
                    if (order == null)
                    {
                        order = new Element();
                    }
                    order.id = id;
					order.item = model.getItem(TalroRix.Contexer.Model.CastString(data["品目"]));
					order.day = TalroRix.Contexer.Model.CastInt(data["日"]) - 1;
					order.qty = TalroRix.Contexer.Model.CastInt(data["数量"]);
                    order.week = ScmCompe.week;
                    order.party = model.getParty(TalroRix.Contexer.Model.CastString(data["プレイヤー"]));
					if (order.item != null && order.party != null)
					{
                        order.isOpen = true;
						this.List.Add(order);
					}
				}
			}

			private void removeOnetimeOrder()
			{
				List<Element> copy = new List<Element>();
                foreach (var element in this.List)
                {
                    if (element.week < ScmCompe.week)
                    {
                        copy.Add(element);
                    }
                }
                this.List = copy;
            }
		}

		/// <summary>
		/// Production orders entered on the 生産オーダ sheet. result is the start day counted from the
		/// order's week, and resourceType and resourceNo name the unit used. Unfinished orders of
		/// earlier weeks stay in the list.
		/// </summary>
		public class ProductionOrder
		{
			public class Element : IComparable
			{
				public string id;
				public string resourceType;
				public int resourceNo;
				public Item.Element item;
				public int day;
				public int week;
				public int qty;
				public string destination;
				public int priority;
				public Party.Element party;
                public Process.Element process;
                public bool isOpen;

                public int result = -1; // 生産結果 -1:未実施
                public int resultWeek = -1; // 実施週

                /// <summary>
                /// Orders by week ascending, then priority descending, then day ascending. Example:
                /// in the same week a priority-3 order comes before a priority-1 order.
                /// </summary>
                public int CompareTo(Object other)
                {
                    Element e = (Element)other;
                    int cmp = this.week - e.week;
                    if (cmp != 0) return cmp;
                    cmp = e.priority - priority;
                    if (cmp != 0) return cmp;
                    cmp = this.day - e.day;
                    return cmp;
                }
            }

            public Context Table;
            public List<Element> List;
			private Model model;

			public void Initialize(Model model)
			{
				this.model = model;
                this.Table = model.database.GetContext("生産オーダ");
				if (this.Table == null)
				{
					throw new Exception("生産オーダシートの設定がありません。");
				}
				this.List = new List<Element>();
			}

			public void ClearTable()
			{
				Table.ClearAllData();
			}

			public Element getProductionOrder(string id)
			{
				foreach (Element productionOrder in List)
				{
					if (productionOrder.id == id)
					{
						return productionOrder;
					}
				}
				return null;
			}

			/// <summary>
			/// Reloads the current week's orders from the sheet. The unit number and day become
			/// 0-based, orders with a quantity of 0 or less are dropped, and quantities are fitted
			/// to the process lot size.
			/// </summary>
			public void LoadRecords()
			{
                removeOneTimeOrder();

				foreach (ContextData data in Table.DataList)
				{
					string id = TalroRix.Contexer.Model.CastString(data["ＩＤ"]);
					Element order = this.getProductionOrder(id);
					if (order == null)
                    {
                        order = new Element();
                    }
                    order.id = id;
					order.item = model.getItem(TalroRix.Contexer.Model.CastString(data["品目"]));
					order.resourceType = TalroRix.Contexer.Model.CastString(data["設備"]);
					order.resourceNo = TalroRix.Contexer.Model.CastInt(data["設備ID"]);
					if (order.resourceNo > 0) { order.resourceNo--; }
					order.day = TalroRix.Contexer.Model.CastInt(data["日"]) - 1;
					order.qty = TalroRix.Contexer.Model.CastInt(data["数量"]);
                    order.week = ScmCompe.week;
                    order.destination = TalroRix.Contexer.Model.CastString(data["輸送先"]);
					order.priority = TalroRix.Contexer.Model.CastInt(data["優先度"]);
					order.party = model.getParty(TalroRix.Contexer.Model.CastString(data["プレイヤー"]));
					if (order.item != null && order.party != null && order.qty > 0)
					{
                        order.isOpen = true;
                        List.Add(order);
                        // 数量はロットサイズを見る
                        int stage = StageVal(order.item.id);
                        // The stage comes from the item id here, not from the player's stage.
                        string ctyp = Process.getCapacityProcessTypeByStage(stage);
                        order.process = model.getProcess(order.item, ctyp);
                        if (order.process != null)
                        {
                            // ロットから超えた場合は新規のオーダを発行する
                            if (stage == 1 && order.process.lotsize > 0)
                            {
								// 加工，仕上はオーダー単位（1オーダー＝1処理：数量は1で処理される）
								int qty = order.qty - order.process.lotsize;
								// Stage 1 splits an order into lots. Example: 25 with lot 10 keeps
								// 10 and adds "-1" with 10 and "-2" with 5. New orders go into
								// List while the loop walks the sheet rows, so no enumeration is
								// disturbed.
								if (qty > 0)
								{
									// このオーダはロットサイズとする
									order.qty = order.process.lotsize;
									// 残りの数量は新規生産オーダとして登録する
									int addNo = 0;
									while (qty > 0) {
										Element wkOrder = new Element();
										wkOrder.id = order.id + "-" + (++addNo);
										wkOrder.item = order.item;
										wkOrder.resourceType = order.resourceType;
										wkOrder.resourceNo = order.resourceNo;
										wkOrder.day = order.day;
										// The last split order takes whatever remains below a full
										// lot.
										wkOrder.qty = qty > order.process.lotsize ? order.process.lotsize : qty;
										wkOrder.week = order.week;
										wkOrder.destination = order.destination;
										wkOrder.priority = order.priority;
										wkOrder.party = order.party;
                                        wkOrder.isOpen = true;
										List.Add(wkOrder);

										qty -= order.process.lotsize;
									}
								}
                            }
							else if (stage == 2 && order.process.lotsize > 0)
							{
								// 生産は量を可変にできる設定
								if (order.qty < order.process.lotsize)
								{
									// Stage 2 raises the quantity to a whole number of lots.
									// Example with lot 10: 5 becomes 10, 20 stays 20, and 25
									// becomes 30 because (24/10)+1 is 3.
									order.qty = order.process.lotsize;
								}
								else
								{
									int rem = (order.qty - 1) / order.process.lotsize + 1;
									order.qty = order.process.lotsize * rem;
								}

							}
                        }

                        if (order.item.equipment != null && order.item.equipment.Length > 0)
                        {
                            // A designated equipment on the item replaces the unit type entered on
                            // the sheet.
                            order.resourceType = order.item.equipment;
                        }
                    }
                }
            }

			private void removeOneTimeOrder()
            {
                List<Element> copy = new List<Element>();
                foreach (var element in this.List)
                {
                    if (element.week < ScmCompe.week)
                    {
                        copy.Add(element);
                    }
                }
                this.List = copy;
            }

			/// <summary>
			/// Finishes running orders whose start day plus lead time equals today, counted from
			/// the order's week. Example: started on day 3 with lead time 2, it arrives on day 0 of
			/// the next week, because 5 equals 0 + 5. The order closes even when no matching
			/// product stock exists.
			/// </summary>
			public void addProductionInventory(int day)
			{
				foreach (Element order in List)
				{
                    if (order.isOpen)
                    {
                        int lt = order.process == null ? 1 : order.process.leadtime;
                        if (order.result >= 0 && order.result + lt == day + (ScmCompe.week - order.week) * 5)
                        {
                            Stock.Element stock = model.getStock(order.party, order.item, order.destination);
                            if (stock != null)
                            {
                                stock.change += order.qty;
                            }

                            order.isOpen = false;
                        }
                    }
				}
			}

			/// <summary>
			/// Rebuilds every asset's load for today from orders that are already started and still
			/// open. Stage 1 counts one unit per order, while other stages count qty times item
			/// load.
			/// </summary>
			public void addProductionCapacity(int day)
			{
				foreach (Asset.Element asset in model.asset.List)
				{
					asset.value = 0;
				}
				foreach (Element productionOrder in List)
				{
					if (productionOrder.party != null && productionOrder.item != null && productionOrder.isOpen)
					{
						if (String.IsNullOrEmpty(productionOrder.resourceType))
						{
							var type = Process.getCapacityProcessTypeByStage(productionOrder.party.stage);
							// Without a unit type the process comes from the player's stage;
							// otherwise it comes from the unit's category.
							productionOrder.process = model.getProcess(productionOrder.item, type);
						} else {
							productionOrder.process = model.process.getProcessByEquipment(productionOrder.resourceType, productionOrder.item);
						}

                        // Example: started on day 1 with lead time 2, the order counts on days 2
                        // and 3, and is closed at the end of day 3 by addProductionInventory.
                        if (productionOrder.process != null && 0 <= productionOrder.result && productionOrder.result + productionOrder.process.leadtime - 1 <= day + (ScmCompe.week - productionOrder.week) * 5)
                        {
                            Asset.Element asset = model.asset.getAsset(productionOrder.party, productionOrder.resourceType, productionOrder.resourceNo);
                            if (asset != null)
                            {
                                if (productionOrder.party.stage == 1)
                                {
                                    asset.value++;
                                }
                                else
                                {
                                    asset.value += productionOrder.qty * productionOrder.item.load;
                                }
                            }
                        }
                    }
				}
			}

			/// <summary>
			/// Starts production per player. Unstarted open orders due by today are sorted by week,
			/// priority and day, and each one starts only if every material is on hand and a unit
			/// has room. Materials are reserved through change straight away, so later orders see
			/// the reduced amount.
			/// </summary>
			public void allocAssetToProduction(int day)
			{
				foreach (Asset.Element asset in this.model.asset.List)
				{
					asset.destination = null;
				}

				foreach (Party.Element party in model.party.List)
				{
					List<Element> orders = new List<Element>();
					foreach (Element productionOrder in this.model.productionOrder.List)
					{
						// Orders from earlier weeks have small day values, so any still waiting
						// are always due.
						if (productionOrder.result < 0 && productionOrder.isOpen && productionOrder.day <= day && productionOrder.party == party)
						{
							orders.Add(productionOrder);
						}
					}
					orders.Sort();
					foreach (Element productionOrder in orders)
					{
						if (isMaterialEnough(productionOrder.item, party, productionOrder.qty))
                        {
                            var load = productionOrder.qty * productionOrder.item.load;
							if (searchFreeAsset(productionOrder.item, party, load, productionOrder.destination, ref productionOrder.resourceType, ref productionOrder.resourceNo))
							{
								productionOrder.result = day;
								productionOrder.resultWeek = ScmCompe.week;
                                this.materialConsume(productionOrder.item, party, productionOrder.qty);
							}
						}
					}
				}
			}

			/// <summary>
			/// Needs stock of every known child of at least qty times child qty, counting today's
			/// pending change. Example: qty 10 with child qty 2 needs 20, so value 15 plus change 3
			/// fails. A missing material stock fails; unknown child ids are ignored.
			/// </summary>
			private bool isMaterialEnough(Item.Element item, Party.Element party, double qty)
			{
				foreach (ChildItem.Element childItem in item.children)
				{
					Item.Element child = model.getItem(childItem.id);
					if (child != null)
					{
						Stock.Element stockc = model.stock.getStockMaterial(party, child);
						if (stockc == null)
						{
							return false;
						}
						if (stockc.value + stockc.change < qty * childItem.qty)
						{
							return false;
						}
					}
				}
                return true;
			}

			/// <summary>
			/// Subtracts from change, so the consumption shows in value only after setStockNext.
			/// </summary>
			private void materialConsume(Item.Element item, Party.Element party, double qty)
			{
				foreach (ChildItem.Element childItem in item.children)
				{
					Item.Element child = model.getItem(childItem.id);
					Stock.Element stockc = model.stock.getStockMaterial(party, child);
					if (stockc != null)
					{
						stockc.change -= qty * childItem.qty;
					}
				}
			}

			/// <summary>
			/// Takes the first candidate unit that is free or already bound to the same destination
			/// and has room for the load. It writes the chosen type and number back through ref and
			/// binds the destination for the day. Example: capacity 100 with load 60 rejects 50 but
			/// accepts 40.
			/// </summary>
			private bool searchFreeAsset(Item.Element item, Party.Element party, double load, string destination, ref string resRourceType, ref int resourceNo)
			{
				if (party.stage == 1 && load > 0)
				{
					// On stage 1 each order occupies one unit of capacity whatever its quantity.
					load = 1;
				}
                var assets = this.model.asset.getAssetCandidates(party, resRourceType, resourceNo);
                foreach (var asset in assets)
                {
                    if (asset.destination == null || asset.destination == destination)
                    {
                        if (asset.value + load <= asset.equipment.capacity)
                        {
                            resRourceType = asset.equipment.type;
                            resourceNo = asset.no;
                            asset.value += load;
                            asset.destination = destination;
                            return true;
                        }
                    }
                }
                return false;
			}
		}

		/// <summary>
		/// Daily stock snapshots used for inventory cost, and the reader of the 在庫オーダ sheet that
		/// seeds product stock.
		/// </summary>
		public class Inventory
		{
			public class Element
			{
                public Party.Element party;
                public Stock.Element stock;
				public int day;
                public int week;
				public double quantity;
			}
            internal Context Table;
            internal List<Element> List;
            private Model model;

            public void Initialize(Model model)
			{
                this.model = model;
                this.Table = model.database.GetContext("在庫オーダ");
                if (this.Table == null)
                {
                    throw new Exception("在庫オーダシートの設定がありません。");
                }
                this.List = new List<Element>();
            }

            public void ClearTable()
            {
                Table.ClearAllData();
            }

            public void saveInventory(int day)
            {
                foreach (var stock in model.stock.List)
                {
                    Element newElem = new Element();
                    newElem.week = ScmCompe.week;
                    newElem.day = day;
                    newElem.stock = stock;
                    // Records value plus pending change, that is, what the stock will hold after
                    // tonight's setStockNext.
                    newElem.quantity = stock.value + stock.change;
                    this.List.Add(newElem);
                }
            }

            /// <summary>
            /// Restores stocks to their week baseline and drops snapshots of this week and later.
            /// </summary>
            public void ClearResults(int week)
            {
                model.stock.ClearResults();
				List<Element> copy = new List<Element>();
                foreach (Element element in List)
                {
                    if (element.week < week)
                    {
                        copy.Add(element);
                    }
                }
                this.List = copy;
            }

			/// <summary>
			/// Sets value, baseline and free stock of the matching product stock from each row.
			/// Rows whose item stage differs from the player's stage are ignored, and free stock of
			/// all other stocks is reset to 0.
			/// </summary>
			public void TranslateOrders()
			{
				if (Table == null) return;
				foreach (var stock in model.stock.List)
				{
					stock.freeStock = 0;
                }
				foreach (var record in this.Table.DataList)
				{
					Item.Element item = model.getItem(TalroRix.Contexer.Model.CastString(record["品目"]));
					Party.Element party = model.getParty(TalroRix.Contexer.Model.CastString(record["プレイヤー"]));
					string destination = TalroRix.Contexer.Model.CastString(record["輸送先"]);
					if (item != null && party != null && item.stage == party.stage)
					{
						double qty = TalroRix.Contexer.Model.CastDouble(record["数量"]);
						if (item != null && party != null)
						{
							Stock.Element stock = model.stock.getStockProduct(party, item, destination);
							if (stock != null)
							{
								stock.value = qty;
								stock.iniValue = qty;
								stock.freeStock = qty;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Daily asset-load snapshots for idle cost, and the reader of the 能力オーダ sheet that sets
		/// each equipment's next capacity or unit count.
		/// </summary>
		public class Capacity
		{
			public class Element
			{
				public Party.Element party;
                public Asset.Element asset;
				public int day;
                public int week;
				public double quantity;
			}
            public Context Table;
            public List<Element> List;
            private Model model;

            public void Initialize(Model model)
			{
                this.model = model;
                this.Table = model.database.GetContext("能力オーダ");
                if (this.Table == null)
                {
                    throw new Exception("能力オーダシートの設定がありません。");
                }
				this.List = new List<Element>();
            }
            public void ClearTable()
            {
                Table.ClearAllData();
            }

            /// <summary>
            /// Clears asset loads and bound destinations, then drops snapshots of this week and
            /// later.
            /// </summary>
            public void ClearResults(int week)
            {
                model.asset.ClearResults();
				List<Element> copy = new List<Element>();
                foreach (Element element in List)
                {
                    if (element.week < week)
                    {
                        copy.Add(element);
                    }
                }
                this.List = copy;
            }

            public void saveCapacity(int day)
            {
                foreach (var asset in model.asset.List)
                {
                    Element newElem = new Element();
                    newElem.week = ScmCompe.week;
                    newElem.day = day;
                    newElem.asset = asset;
                    newElem.quantity = asset.value;
                    this.List.Add(newElem);
                }
            }

            /// <summary>
            /// Stage-2 equipment takes the requested figure as capacity; other stages take it as a
            /// unit count. After week 0 a reduction may cut at most log percent per week, rounded
            /// up, while increases are unlimited.
            /// </summary>
            public void TranslateOrders()
			{
				if (Table == null) return;
				foreach (var record in this.Table.DataList)
				{
					string type = TalroRix.Contexer.Model.CastString(record["設備"]);
					double qty = TalroRix.Contexer.Model.CastDouble(record["数量"]);
					Party.Element party = model.getParty(TalroRix.Contexer.Model.CastString(record["プレイヤー"]));
					if (party != null)
					{
						Equipment.Element element = this.model.getEquipment(party, type);
						if (element != null)
						{
							int quantity = 1;
							int stage = StageVal(type);
							if (stage != 2)
							{
								quantity = (int)qty;
							}

							if (stage == 2)
							{
								// Example with log 50: capacity 30 gives a cut limit of
								// (1500+99)/100 = 15, so a request of 10 becomes 15 and a request
								// of 20 stays 20.
								int dif = (int)((element.capacity * log + 99) / 100);
								if (week == 0 || dif == 0)
								{
									element.capacityNext = qty;
								}
								else if (qty < element.capacity - dif)
								{
									element.capacityNext = element.capacity - dif;
								}
								else
								{
									element.capacityNext = qty;
								}
							}
							if (stage != 2)
							{
								// Example: 3 units give a limit of (150+99)/100 = 2, so a request
								// of 0 becomes 1. A current count of 0 gives a limit of 0, and the
								// request is taken as it is.
								int dif = (element.quantity * log + 99) / 100;
								if (week == 0 || dif == 0)
								{
									element.quantityNext = quantity;
								}
								else if (quantity < element.quantity - dif)
								{
									element.quantityNext = element.quantity - dif;
								}
								else
								{
									element.quantityNext = quantity;
								}
							}

						}
					}
				}
            }

            /// <summary>
            /// Applies the pending settings and replaces every equipment's assets with new units
            /// numbered from 0. New units start with zero load and no destination. Asset ids are
            /// list counts, so they stay unique only within one rebuild.
            /// </summary>
            public void TranslateOrdersNext()
            {
				foreach (var equipment in model.equipment.List)
				{
					equipment.quantity = equipment.quantityNext;
					equipment.capacity = equipment.capacityNext;
					List<Asset.Element> copy = new List<Asset.Element>();
					foreach (var ast in model.asset.List)
					{
						if (ast.equipment != equipment)
						{
							copy.Add(ast);
						}
					}
					model.asset.List = copy;
					for (int i = 0; i < equipment.quantity; i++)
					{
						Asset.Element newAst = new Asset.Element();
						newAst.id = model.asset.List.Count.ToString();
						newAst.no = i;
						newAst.equipment = equipment;
						model.asset.List.Add(newAst);
					}
				}
			}

        }

		/// <summary>
		/// Cost and revenue entries per player, day, week and type. StoreRecords sums them into one
		/// sheet row per player and week. isSimulationResulted tells NextPeriod that this week has
		/// results.
		/// </summary>
		public class Account
		{
			public class Element
			{
                public Party.Element party;
                public int day;
				public int week;
				public double value;
				public string accType;
			}

            internal List<Element> List = new List<Element>();
            internal Context Table;
            private string title = "評価指標計算";
			private Model model;

			public void Initialize(Model model)
			{
				this.model = model;
				this.Table = model.database.GetContext(this.title);
				if (this.Table == null)
				{
					throw new Exception(this.title + "シートの設定がありません。");
				}
				this.List = new List<Element>();
			}

            public void ClearResults(int week)
            {
				List<Element> copy = new List<Element>();
				foreach (Element element in this.List)
                {
                    if (element.week < week)
                    {
                        copy.Add(element);
                    }
                }
                this.List = copy;
            }
            /// <summary>
            /// Rebuilds the sheet from scratch each time. Week is shown 1-based, 販売収益 entries go to
            /// the 総売上 column, and entries of any other type are skipped.
            /// </summary>
            public void StoreRecords()
			{
				Table.ClearAllData();
				foreach (var element in this.List)
				{
					if (element.party != null)
					{
						ContextData rec = this.getRecord(element.party.id, element.week);
						if (rec == null)
						{
							rec = Table.AddData();
							rec["プレイヤー"] = element.party.id;
							rec["週"] = element.week + 1;
							rec["在庫管理費"] = 0;
							rec["直接業務費"] = 0;
							rec["設備費"] = 0;
							rec["直接材料費"] = 0;
							rec["機会損失費"] = 0;
							rec["総売上"] = 0;
							rec["総利益"] = 0;
						}

						if (element.accType == "在庫管理費")
						{
							rec["在庫管理費"] = TalroRix.Contexer.Model.CastDouble(rec["在庫管理費"]) + element.value;
						}
						else if (element.accType == "直接業務費")
						{
							rec["直接業務費"] = TalroRix.Contexer.Model.CastDouble(rec["直接業務費"]) + element.value;
						}
						else if (element.accType == "設備費")
						{
							rec["設備費"] = TalroRix.Contexer.Model.CastDouble(rec["設備費"]) + element.value;
						}
						else if (element.accType == "直接材料費")
						{
							rec["直接材料費"] = TalroRix.Contexer.Model.CastDouble(rec["直接材料費"]) + element.value;
						}
						else if (element.accType == "機会損失費")
						{
							rec["機会損失費"] = TalroRix.Contexer.Model.CastDouble(rec["機会損失費"]) + element.value;
						}
						else if (element.accType == "販売収益")
						{
							rec["総売上"] = TalroRix.Contexer.Model.CastDouble(rec["総売上"]) + element.value;
						}
						else if (element.accType == "総利益")
						{
							rec["総利益"] = TalroRix.Contexer.Model.CastDouble(rec["総利益"]) + element.value;
						}
					}
				}
				Table.SetTargetRecords();
			}

			/// <summary>
			/// Finds a row by player and 1-based week. The direct casts expect the string and int
			/// values that StoreRecords itself wrote.
			/// </summary>
			private ContextData getRecord(string party, int week)
			{
                if (this.Table == null)
                {
                    return null;
                }
				foreach (ContextData data in this.Table.DataList)
				{
					string pty = (string)data["プレイヤー"];
					int wk = (int)data["週"];
					if (pty == party && wk - 1 == week)
					{
						return data;
					}
				}
				return null;
			}

			/// <summary>
			/// Ships open orders due by today, oldest first, only in full: a stock of value plus
			/// change at least equal to the quantity. result is counted from the order's week, so
			/// an order of last week shipped on day 1 gets 6.
			/// </summary>
			public void setSalesOrderResults(int day)
			{
				this.model.salesOrder.List.Sort();
				foreach (var salesOrder in this.model.salesOrder.List)
				{
					if (salesOrder.isOpen && salesOrder.day <= day)
					{
						Stock.Element stock = model.stock.getStockProduct(salesOrder.party, salesOrder.item, salesOrder.destination);
						if (stock != null && stock.value + stock.change >= salesOrder.qty)
						{
							stock.change -= salesOrder.qty;
							salesOrder.result = (ScmCompe.week - salesOrder.week) * 5 + day;
							salesOrder.resultWeek = ScmCompe.week;
							salesOrder.isOpen = false;
							double newQty = salesOrder.qty;
							// Units covered by seeded free stock raise neither salesActuial nor
							// revenue. Example: free 30 and order 20 leave free 10 with no entry;
							// free 30 and order 50 use up all 30, add 20 × price to salesActuial,
							// and post a revenue entry of 50 × price.
							if (0 < stock.freeStock)
							{
								if (stock.freeStock >= newQty)
								{
									stock.freeStock -= newQty;
									continue;
								}
								newQty -= stock.freeStock;
								stock.freeStock = 0;
							}
                            salesOrder.party.salesActuial += salesOrder.item.price * newQty;
							Element newElem = new Element();
							newElem.accType = "販売収益";
							newElem.day = day;
							newElem.party = salesOrder.party;
							newElem.value = salesOrder.qty * salesOrder.item.price;
							newElem.week = ScmCompe.week;
							model.account.List.Add(newElem);
						}
					}
				}
			}

			/// <summary>
			/// Every truck unit with any load today posts its transport process's fixed cost as an
			/// operating cost, once per unit per day.
			/// </summary>
			public void calcTransferCost(int day)
			{
				foreach (var asset in model.asset.List)
				{
					if (asset.equipment.stage == 3)
					{
						Process.Element proc = model.process.getProcessByEquipment(asset.equipment.type, null);
						if (proc != null && asset.value > 0)
						{
							Element newElem = new Element();
							newElem.party = asset.equipment.party;
							newElem.day = day;
							newElem.week = ScmCompe.week;
							newElem.value = proc.fixedCost;
							newElem.accType = "直接業務費";
							List.Add(newElem);
						}
					}
				}
			}

            /// <summary>
            /// Sums this week's snapshots per stock as quantity × price × interestRate. Example:
            /// 100 units at price 50 for 5 days give 5 × 100 × 50 × 0.002 = 50. One entry is posted
            /// per player, even when it is zero.
            /// </summary>
            public void calcInventoryCost()
            {
                foreach (var stock in model.stock.List)
                {
                    stock.cost = 0;
                }
                foreach (var inventory in model.inventory.List)
                {
                    if (inventory.week == ScmCompe.week && inventory.quantity != 0)
                    {
                        inventory.stock.cost += inventory.quantity * inventory.stock.price * interestRate;
                    }
                }
                foreach (var party in model.party.List)
                {
                    double cost = 0;
                    foreach (var stock in model.stock.List)
                    {
                        if (stock.party == party)
                        {
                            cost += stock.cost;
                        }
                    }
                    Element newElem = new Element();
                    newElem.accType = "在庫管理費";
                    newElem.party = party;
                    newElem.value = cost;
                    newElem.week = ScmCompe.week;
					List.Add(newElem);
                }
            }

            /// <summary>
            /// Reuses asset values as accumulators. Each day's unused capacity times the
            /// equipment's idle cost is added up; example: capacity 100 with 60 used and idle cost
            /// 2 gives 80 for that day. Capacity is the equipment's current value, not the value of
            /// that day.
            /// </summary>
            public void calcAssetIdleCost()
            {
                foreach (var asset in model.asset.List)
                {
                    asset.value = 0;
                }
                foreach (var capacity in model.capacity.List)
                {
                    if (capacity.week == ScmCompe.week)
                    {
                        double dif = capacity.asset.equipment.capacity - capacity.quantity;
                        if (dif > 0)
                        {
                            capacity.asset.value += capacity.asset.equipment.idleCost * dif;
                        }
                    }
                }
                foreach (var party in model.party.List)
                {
                    double idleCost = 0;
                    foreach (var asset in model.asset.List)
                    {
                        if (asset.equipment.party == party)
                        {
                            idleCost += asset.value;
                        }
                    }

                    Element newElem = new Element();
                    newElem.accType = "設備費";
                    newElem.party = party;
                    newElem.value = idleCost;
                    newElem.week = ScmCompe.week;
					this.List.Add(newElem);
                }
            }


			/// <summary>
			/// Charges each player for its open orders. Days late (d) count from the order day in
			/// its own week, or from day 0 for older orders. A late order of this week adds price ×
			/// qty × inventoryFine once, and every late order adds d × price × qty × SalesFine.
			/// Example: day-2 order of 10 at price 100, unshipped: 40 + 3 × 1000 × 0.01 = 70.
			/// </summary>
			public void calcPastDuePenalty()
			{
				foreach (var party in model.party.List)
				{
					party.penalty = 0;
					foreach (var order in this.model.salesOrder.List)
					{
						if (order.isOpen && order.party == party)
						{
							int d = 0;
							int d0 = order.week == ScmCompe.week ? order.day : 0;
							if (order.result < 0)
							{
								d = 5 - d0;
							}
							else if (d0 < order.result)
							{
								d = order.result - d0;
							}
							if (d > 0 && order.week == ScmCompe.week)
							{
								party.penalty += order.item.price * order.qty * inventoryFine;
							}
							if (d > 0)
							{
								party.penalty += d * order.item.price * order.qty * SalesFine;
							}
						}
					}
					Element newElem = new Element();
					newElem.accType = "機会損失費";
					newElem.party = party;
					newElem.value = party.penalty;
					newElem.week = ScmCompe.week;
					model.account.List.Add(newElem);
				}
			}

			/// <summary>
			/// Posts material cost and the process's fixed cost for every open purchase of this
			/// week. Stage-1 players pay the item's purchase cost and others its selling price. No
			/// entry is made when the player's purchase process for the item is missing.
			/// </summary>
			public void calcPurchasedCost()
			{
				foreach (var purchase in this.model.purchaseOrder.List)
				{
                    if (purchase.isOpen && purchase.party != null && purchase.week >= ScmCompe.week)
                    {
                        double cost = purchase.item.price;
                        if (purchase.party.stage == 1)
                        {
                            cost = purchase.item.cost;
                        }
                        string key = "";
                        if (purchase.party.stage == 1)
                        {
                            key = "加工工程";
                        }
                        else if (purchase.party.stage == 2)
                        {
                            key = "部品購買";
                        }
                        else if (purchase.party.stage == 3)
                        {
                            key = "製品購買";
                        }
                        Process.Element proc = model.getProcess(purchase.item, key);
                        if (proc != null)
                        {
                            // For stage 1 the entry's day is moved by the lead time; only the
                            // stored day changes, not the week.
                            int d = purchase.day;
                            if (purchase.party.stage == 1)
                            {
                                d = d + proc.leadtime;
                            }
                            Element newElem = new Element();
                            newElem.party = purchase.party;
                            newElem.day = d;
                            newElem.week = ScmCompe.week;
                            newElem.value = cost * purchase.qty;
                            newElem.accType = "直接材料費";
                            model.account.List.Add(newElem);

                            newElem = new Element();
                            newElem.party = purchase.party;
                            newElem.day = d;
                            newElem.week = ScmCompe.week;
                            newElem.value = proc.fixedCost;
                            newElem.accType = "直接業務費";
                            model.account.List.Add(newElem);
                        }
                    }
				}
			}

			public void calcFinalInventoryCost()
			{
				// 最終在庫はなかったこととする

				if (ScmCompe.week == ScmCompe.finalWeek - 1)
				{
					// Credits the value of end-of-round stock beyond free stock. Example: value
					// 40, free stock 10 and price 5 post -150. The entry is dated week finalWeek,
					// so it lands in a sheet row of week 11.
					foreach (var stock in model.stock.List)
					{
						if (!(stock.freeStock > stock.value))
						{
							double cost = stock.item.price;
							double finalStock = stock.value - stock.freeStock;
							if (finalStock != 0)
							{
								Element newElem = new Element();
								newElem.party = stock.party;
								newElem.day = 0;
								newElem.week = ScmCompe.finalWeek;
								newElem.value = -finalStock * cost;
								newElem.accType = "直接材料費";
								model.account.List.Add(newElem);
							}
						}
					}
				}
			}

			/// <summary>
			/// Adds purchased goods to the buyer's material stock on the arrival day, counted
			/// across weeks. Example: ordered on day 3 with lead time 4, they arrive on day 2 of
			/// the next week, because 7 equals 2 + 5.
			/// </summary>
			public void addPurchasedInventory(int day)
			{
				foreach (var purchase in model.purchaseOrder.List)
				{
                    if (purchase.isOpen && purchase.party != null)
                    {
                        // 前工程の外部購買分は在庫品目リストにない為，Stockはnullとなる -> 品目再設定
                        Item.Element item = purchase.item;
                        // Stage-1 players buy a part but hold its "M" copy as material, which is
                        // the first child link that ChildItem adds; the process is still looked up
                        // with the purchased item.
                        if (purchase.party.stage == 1 && item.children.Count > 0)
                        {
                            string iId = item.children[0].id;
                            item = model.item.getItem(iId);
                        }

                        string key = "";
                        if (purchase.party.stage == 1)
                        {
                            key = "加工工程";
                        }
                        else if (purchase.party.stage == 2)
                        {
                            key = "部品購買";
                        }
                        else if (purchase.party.stage == 3)
                        {
                            key = "製品購買";
                        }
                        Process.Element process = model.getProcess(purchase.item, key);
                        if (process != null && purchase.day + process.leadtime == day + (ScmCompe.week - purchase.week) * 5)
                        {
                            Stock.Element stock = this.model.stock.getStockMaterial(purchase.party, item);
                            if (stock != null)
                            {
                                stock.change += purchase.qty;
                            }
                        }
                    }
				}
			}

			/// <summary>
			/// True once any entry of the current week exists. calcInventoryCost posts one entry
			/// per player on every Simulation, so one completed run is enough.
			/// </summary>
			public bool isSimulationResulted
			{
                get {
                    foreach (var record in this.List)
                    {
                        if (record.week == ScmCompe.week)
                        {
                            return true;
                        }
                    }
                    return false;
                }
            }

        }
		/// <summary>
		/// Writes derived demand and spread per item into the 需要予測 sheet. GenerateOrders later
		/// reads the same sheet's week and 分散 columns.
		/// </summary>
		public class DemandForecast
		{
			public Context Table;
			public List<Element> List;
			private Model model;
			private string title = "需要予測";

			public class Element
			{

            }

            public void Initialize(Model model)
			{
				this.model = model;
				this.Table = model.database.GetContext(title);
				if (Table == null)
				{
					throw new Exception(title + "シートの設定がありません。");
				}
			}

			/// <summary>
			/// Creates a row keyed by the item id when none exists, so stage-0 copies and sub-parts
			/// get rows too; demand is truncated to an int.
			/// </summary>
			public void SetDemands(int week)
			{
				foreach (var item in this.model.item.List)
				{
					ContextData record = this.Table[item.id];
					if (record == null)
					{
						record = Table.AddDataWithId(item.id, true);
					}
					record[week.ToString()] = (int)item.demand;
				}
			}

			public void SetDiviation()
			{
				foreach (var item in this.model.item.List)
				{
					ContextData record = Table[item.id];
					if (record == null)
					{
						record = Table.AddDataWithId(item.id, true);
					}
					// Stores the square root of the summed variance, truncated to an int.
					record["分散"] = (int)Math.Sqrt(item.variance);
				}
			}

		}

		/// <summary>
		/// Week list sheet. SelectCurrent moves the host view to the row of the current week.
		/// </summary>
		public class WeekTable
		{
            public class Element
            {
                public int week;
            }

            public Context Table;
            public List<Element> List;
            private Model model;
            private string title = "週";

            public void Initialize(Model model)
			{
				this.model = model;
				this.Table = model.database.GetContext(title);
				if (Table == null)
				{
					throw new Exception(title + "シートの設定がありません。");
				}
				List = new List<Element>();
			}

            public void LoadRecords()
			{
                List.Clear();
                foreach (ContextData data in Table.DataList)
				{
                    Element element = new Element();
                    element.week = TalroRix.Contexer.Model.CastInt(data["ID"]);
                    this.List.Add(element);
                }
            }

            public void SelectCurrent()
			{
                // Rows are looked up by the 1-based week. The view is touched only when a matching
                // row and a cached source both exist.
                ContextData record = Table[week + 1];
                if (record != null && Table.GetCachedSource() != null)
                {
                    Table.GetCachedSource().TableView.ActiveRecord = record;
                }
            }
        }

		/// <summary>
		/// Writes the shipping result sheet after each Simulation.
		/// </summary>
		public class ShippingRecord
		{
			public class Element
			{
			}

			public Context Table;
            private Model model;

            public void Initialize(Model model)
			{
				this.model = model;
				this.Table = model.database.GetContext("出荷実績");
				if (this.Table == null)
				{
					throw new Exception("出荷実績シートの設定がありません。");
				}
			}

            public void ClearTable()
            {
                Table.ClearAllData();
            }

            public void RedrawRecords()
            {
                this.Table.SetTargetRecords();
            }

			public void StoreRecords()
			{
				this.Table.ClearAllData();
				foreach (var salesOrder in this.model.salesOrder.List)
				{
					// Includes this week's orders, orders shipped this week, and every order still
					// open from any week, so backlog stays visible.
					if (salesOrder.week == ScmCompe.week || salesOrder.resultWeek == ScmCompe.week || salesOrder.isOpen)
					{
						ContextData rec = this.Table.AddData();
						rec.SetKeyValue(salesOrder.id);
                        int week = salesOrder.week + 1;
                        rec["品目"] = salesOrder.item.id;
						rec["日"] = salesOrder.day + 1;
						rec["数量"] = salesOrder.qty;
						rec["輸送先"] = salesOrder.destination;
						rec["プレイヤー"] = salesOrder.party.id;
						rec["週"] = week.ToString();
						// Written 1-based, so an unshipped order (result -1) shows 0.
						rec["実績"] = salesOrder.result + 1;
					}
				}
				this.Table.SetTargetRecords();
			}
		}

		/// <summary>
		/// Writes the production result sheet after each Simulation.
		/// </summary>
		public class OperationRecord
		{
			public class Element
			{

			}
            public Context Table;
            private Model model;

            public void Initialize(Model model)
			{
				this.model = model;
				this.Table = model.database.GetContext("生産実績");
				if (this.Table == null)
				{
					throw new Exception("生産実績シートの設定がありません。");
				}
			}
            public void ClearTable()
            {
                Table.ClearAllData();
            }

            public void RedrawRecords()
            {
                this.Table.SetTargetRecords();
            }

			public void StoreRecords()
			{
				if (this.Table == null)
				{
					return;
				}
				this.Table.ClearAllData();
				foreach (var productionOrder in this.model.productionOrder.List)
				{
					if (productionOrder.week == ScmCompe.week)
					{
						ContextData rec = this.Table.AddData();
						rec.SetKeyValue(productionOrder.id);
                        int week = productionOrder.week + 1;
                        rec["品目"] = productionOrder.item.id;
						rec["日"] = productionOrder.day + 1;
						rec["数量"] = productionOrder.qty;
						rec["輸送先"] = productionOrder.destination;
						rec["プレイヤー"] = productionOrder.party.id;
						rec["週"] = week.ToString();
						rec["実績"] = productionOrder.result + 1;
						rec["設備"] = productionOrder.resourceType;
						// The unit number goes back to 1-based, and 実績 shows 0 for an order never
						// started.
						rec["設備ＩＤ"] = productionOrder.resourceNo + 1;
					}
				}
				this.Table.SetTargetRecords();
            }

        }

		/// <summary>
		/// Daily stock sheet. Initialization writes a day-0 snapshot and Simulation writes one row
		/// per stock per day.
		/// </summary>
		public class InventoryPlan
		{
			public class Element
			{
			}

			public Context Table;
			private string title = "在庫推移";
			private Model model;

			public void Initialize(Model model)
			{
				this.model = model;
				this.Table = model.database.GetContext(title);
				if (this.Table == null)
				{
					throw new Exception(title + "シートの設定がありません。");
				}
			}
            public void ClearTable()
            {
                Table.ClearAllData();
            }

            public void RedrawRecords()
            {
                Table.SetTargetRecords();
            }

			public void StoreRecords(int day)
			{
				foreach (var stock in this.model.stock.List)
				{
					ContextData rec = this.Table.AddData();
					if (stock.item == null)
					{
						throw new Exception("在庫計算エラー");
					}
                    string itemId = stock.item.id;
                    // Material rows of stage-1 players show the id with an "M" first character.
                    if (stock.sell < 0 && stock.party.stage == 1)
                    {
                        if (itemId.Length > 1)
                        {
                            itemId = "M" + itemId.Substring(1);
                        }
                    }
                    rec["品目"] = itemId;
					rec["日"] = (Decimal)day + Decimal.One;
					rec["数量"] = stock.value;
					rec["増減"] = stock.change;
					rec["結果"] = stock.value + stock.change;
					rec["プレイヤー"] = stock.party == null ? null : stock.party.id;
					rec["週"] = ScmCompe.week + 1;
					rec["輸送先"] = stock.location;
					// Kind 1 marks product stock and 2 marks material stock.
					rec["在庫区分"] = stock.sell == 1 ? 1 : 2;
				}
			}
		}

		/// <summary>
		/// Daily capacity sheet with one row per equipment per day.
		/// </summary>
		public class CapacityPlan
		{
			public class Element
			{
			}

			public Context Table;
			private string title = "能力推移";
			private Model model;

			public void Initialize(Model model)
			{
				this.model = model;
				this.Table = model.database.GetContext(title);
				if (this.Table == null)
				{
					throw new Exception(title + "シートの設定がありません。");
				}
			}
			public void ClearTable()
			{
				Table.ClearAllData();
			}

			public void RedrawRecords()
			{
				Table.SetTargetRecords();
			}

			public void StoreRecords(int day)
			{
				foreach (var equip in this.model.equipment.List)
				{
					ContextData rec = this.Table.AddData();
					rec["設備"] = equip.type;
					rec["日"] = (Decimal)day + Decimal.One;
					rec["数量"] = (decimal)equip.quantity;
					rec["能力"] = equip.capacity;
					// Available units are capacity times unit count; used units sum today's load
					// of the equipment's assets, matched by equipment id.
					rec["可能数"] = equip.capacity * equip.quantity;
					rec["プレイヤー"] = equip.party == null ? null : equip.party.id;
					rec["週"] = ScmCompe.week + 1;
                    double used = 0;
                    foreach (Asset.Element ast in this.model.asset.List)
                    {
                        if (ast.equipment.id == equip.id)
                        {
                            used += ast.value;
                        }
                    }
					rec["利用数"] = used;
				}
			}
		}
		//==============================================================================
		// 共通サブ関数

		private static int log = 50;
		/// <summary>
		/// Per-day rate applied to stock value in calcInventoryCost.
		/// </summary>
		private static double interestRate = 0.002;
		/// <summary>
		/// One-off share of order value charged for a late order of the current week.
		/// </summary>
		private static double inventoryFine = 0.04;
		/// <summary>
		/// Per-day share of order value charged for each late day.
		/// </summary>
		private static double SalesFine = 0.01;

		/// <summary>
		/// Static and read as ScmCompe.week by nested classes, so every component and every add-in
		/// instance in the process share one week.
		/// </summary>
		private static int week = 0;
		/// <summary>
		/// The round ends when week reaches finalWeek - 1.
		/// </summary>
		private static int finalWeek = 10; // ラウンド数
		/// <summary>
		/// Multiplier on last week's purchases that caps generated demand in GenerateOrders.
		/// </summary>
		private static double overCapacity = 1.5;
		/// <summary>
		/// One generator shared by order generation and all quantity draws, so runs are not
		/// repeatable.
		/// </summary>
		private static System.Random random = new Random();

		/// <summary>
		/// Day count of Simulation's loop. Week offsets elsewhere are hard-coded as 5, so changing
		/// this value alone would not move them.
		/// </summary>
		private int days = 5; // 1週の日数
		/// <summary>
		/// False until Initialization runs, and it gates the other three actions.
		/// </summary>
		private bool initialized;

		//==============================================================================
		// グローバル変数
		public Model model = new Model();

		/// <summary>
		/// One instance of each component lives for the life of the add-in. setTables links them
		/// into the Model on every Initialization.
		/// </summary>
		public PartyGroup partyGroup = new PartyGroup();
        public Party party = new Party();
        public Item item = new Item();
        public ChildItem childItem = new ChildItem();
        public Equipment equipment = new Equipment();
        public Process process = new Process();
        public DemandForecast demandForecast = new DemandForecast();
        public WeekTable weekTable = new WeekTable();

        public SalesOrder salesOrder = new SalesOrder();
		public PurchaseOrder purchaseOrder = new PurchaseOrder();
		public ProductionOrder productionOrder = new ProductionOrder();
		public Stock stock = new Stock();
		public Asset asset = new Asset();
        public Inventory inventory = new Inventory();
		public Capacity capacity = new Capacity();
		public Account account = new Account();

		public ShippingRecord shippingRecord = new ShippingRecord();
		public OperationRecord operationRecord = new OperationRecord();
		public InventoryPlan inventoryPlan = new InventoryPlan();
		public CapacityPlan capacityPlan = new CapacityPlan();

        /// <summary>
        /// Set by Start and copied into the Model by setTables.
        /// </summary>
        private Project database;

		/// <summary>
		/// Fills every Model field before calling any Initialize, because each Initialize reads
		/// model.database. The first missing sheet throws and stops the remaining bindings.
		/// </summary>
		private void setTables()
        {
            this.model.database = this.database;
            this.model.partyGroup = this.partyGroup;
            this.model.party = this.party;
			this.model.item = this.item;
			this.model.childItem = this.childItem;
			this.model.process = this.process;
			this.model.equipment = this.equipment;
			this.model.salesOrder = this.salesOrder;
			this.model.purchaseOrder = this.purchaseOrder;
			this.model.productionOrder = this.productionOrder;
			this.model.stock = this.stock;
            this.model.inventory = this.inventory;
			this.model.asset = this.asset;
			this.model.capacity = this.capacity;
			this.model.demandForecast = this.demandForecast;
			this.model.weekTable = this.weekTable;
            this.model.account = this.account;
			
            this.partyGroup.Initialize(this.model);
            this.party.Initialize(this.model);
            this.process.Initialize(this.model);
			this.item.Initialize(this.model);
			this.equipment.Initialize(this.model);
			this.childItem.Initialize(this.model);
			this.salesOrder.Initialize(this.model);
			this.purchaseOrder.Initialize(this.model);
			this.productionOrder.Initialize(this.model);
			this.asset.Initialize(this.model);
			this.stock.Initialize(this.model);
			this.inventory.Initialize(this.model);
			this.capacity.Initialize(this.model);
			this.shippingRecord.Initialize(this.model);
			this.operationRecord.Initialize(this.model);
			this.inventoryPlan.Initialize(this.model);
			this.capacityPlan.Initialize(this.model);
			this.demandForecast.Initialize(this.model);
			this.weekTable.Initialize(this.model);
			this.account.Initialize(this.model);
		}

		// テーブルのデータを消す
		internal void ClearTables()
		{
			// Empties the order, record and plan sheets. The forecast, account, capacity and
			// inventory order sheets are not touched here.
			this.salesOrder.ClearTable();
			this.purchaseOrder.ClearTable();
			this.productionOrder.ClearTable();
			this.shippingRecord.ClearTable();
			this.operationRecord.ClearTable();
			this.inventoryPlan.ClearTable();
			this.capacityPlan.ClearTable();
		}

		/// <summary>
		/// Lookup rows of (x, value), sorted ascending by x from 0.001 to 0.999 in steps of 0.001.
		/// The value column rises with x and is mirrored in sign around the 0.5 row.
		/// </summary>
		private double[,] probs = 
	{
		{0.001, -3.090232306},
		{0.002, -2.878161739},
		{0.003, -2.747781385},
		{0.004, -2.652069808},
		{0.005, -2.575829304},
		{0.006, -2.512144328},
		{0.007, -2.45726339},
		{0.008, -2.408915546},
		{0.009, -2.365618127},
		{0.01, -2.326347874},
		{0.011, -2.290367878},
		{0.012, -2.257129244},
		{0.013, -2.226211769},
		{0.014, -2.197286377},
		{0.015, -2.170090378},
		{0.016, -2.144410621},
		{0.017, -2.12007169},
		{0.018, -2.096927429},
		{0.019, -2.074854734},
		{0.02, -2.053748911},
		{0.021, -2.033520149},
		{0.022, -2.014090812},
		{0.023, -1.99539331},
		{0.024, -1.977368428},
		{0.025, -1.959963985},
		{0.026, -1.943133751},
		{0.027, -1.926836573},
		{0.028, -1.911035648},
		{0.029, -1.895697924},
		{0.03, -1.880793608},
		{0.031, -1.866295743},
		{0.032, -1.852179859},
		{0.033, -1.838423669},
		{0.034, -1.825006821},
		{0.035, -1.811910673},
		{0.036, -1.799118107},
		{0.037, -1.786613365},
		{0.038, -1.77438191},
		{0.039, -1.762410298},
		{0.04, -1.750686071},
		{0.041, -1.739197665},
		{0.042, -1.727934322},
		{0.043, -1.716886018},
		{0.044, -1.706043397},
		{0.045, -1.69539771},
		{0.046, -1.684940768},
		{0.047, -1.674664889},
		{0.048, -1.664562861},
		{0.049, -1.654627902},
		{0.05, -1.644853627},
		{0.051, -1.635234015},
		{0.052, -1.625763386},
		{0.053, -1.616436371},
		{0.054, -1.607247892},
		{0.055, -1.59819314},
		{0.056, -1.589267557},
		{0.057, -1.580466818},
		{0.058, -1.571786817},
		{0.059, -1.563223647},
		{0.06, -1.554773595},
		{0.061, -1.546433122},
		{0.062, -1.538198859},
		{0.063, -1.530067588},
		{0.064, -1.522036242},
		{0.065, -1.514101888},
		{0.066, -1.506261723},
		{0.067, -1.498513068},
		{0.068, -1.490853355},
		{0.069, -1.483280127},
		{0.07, -1.475791028},
		{0.071, -1.468383798},
		{0.072, -1.461056269},
		{0.073, -1.453806359},
		{0.074, -1.446632067},
		{0.075, -1.439531471},
		{0.076, -1.432502721},
		{0.077, -1.425544037},
		{0.078, -1.418653706},
		{0.079, -1.411830078},
		{0.08, -1.40507156},
		{0.081, -1.398376621},
		{0.082, -1.391743779},
		{0.083, -1.385171608},
		{0.084, -1.378658729},
		{0.085, -1.372203809},
		{0.086, -1.365805563},
		{0.087, -1.359462745},
		{0.088, -1.353174155},
		{0.089, -1.346938626},
		{0.09, -1.340755034},
		{0.091, -1.334622287},
		{0.092, -1.328539329},
		{0.093, -1.322505137},
		{0.094, -1.316518718},
		{0.095, -1.310579112},
		{0.096, -1.304685385},
		{0.097, -1.298836633},
		{0.098, -1.293031976},
		{0.099, -1.287270563},
		{0.1, -1.281551566},
		{0.101, -1.275874179},
		{0.102, -1.270237622},
		{0.103, -1.264641136},
		{0.104, -1.25908398},
		{0.105, -1.253565438},
		{0.106, -1.248084811},
		{0.107, -1.242641419},
		{0.108, -1.237234599},
		{0.109, -1.231863709},
		{0.11, -1.22652812},
		{0.111, -1.221227222},
		{0.112, -1.21596042},
		{0.113, -1.210727133},
		{0.114, -1.205526796},
		{0.115, -1.200358858},
		{0.116, -1.195222781},
		{0.117, -1.190118042},
		{0.118, -1.185044128},
		{0.119, -1.18000054},
		{0.12, -1.174986792},
		{0.121, -1.170002408},
		{0.122, -1.165046922},
		{0.123, -1.160119883},
		{0.124, -1.155220847},
		{0.125, -1.15034938},
		{0.126, -1.145505061},
		{0.127, -1.140687476},
		{0.128, -1.135896221},
		{0.129, -1.131130901},
		{0.13, -1.126391129},
		{0.131, -1.121676528},
		{0.132, -1.116986728},
		{0.133, -1.112321367},
		{0.134, -1.107680092},
		{0.135, -1.103062556},
		{0.136, -1.09846842},
		{0.137, -1.093897353},
		{0.138, -1.089349028},
		{0.139, -1.084823128},
		{0.14, -1.080319341},
		{0.141, -1.075837361},
		{0.142, -1.071376889},
		{0.143, -1.066937632},
		{0.144, -1.062519302},
		{0.145, -1.058121618},
		{0.146, -1.053744302},
		{0.147, -1.049387085},
		{0.148, -1.0450497},
		{0.149, -1.040731886},
		{0.15, -1.036433389},
		{0.151, -1.032153958},
		{0.152, -1.027893346},
		{0.153, -1.023651312},
		{0.154, -1.019427618},
		{0.155, -1.015222033},
		{0.156, -1.011034328},
		{0.157, -1.006864279},
		{0.158, -1.002711665},
		{0.159, -0.998576271},
		{0.16, -0.994457883},
		{0.161, -0.990356294},
		{0.162, -0.986271299},
		{0.163, -0.982202695},
		{0.164, -0.978150286},
		{0.165, -0.974113877},
		{0.166, -0.970093277},
		{0.167, -0.966088297},
		{0.168, -0.962098754},
		{0.169, -0.958124465},
		{0.17, -0.954165253},
		{0.171, -0.950220942},
		{0.172, -0.946291358},
		{0.173, -0.942376333},
		{0.174, -0.938475698},
		{0.175, -0.934589291},
		{0.176, -0.930716949},
		{0.177, -0.926858513},
		{0.178, -0.923013826},
		{0.179, -0.919182735},
		{0.18, -0.915365088},
		{0.181, -0.911560735},
		{0.182, -0.90776953},
		{0.183, -0.903991328},
		{0.184, -0.900225986},
		{0.185, -0.896473364},
		{0.186, -0.892733324},
		{0.187, -0.889005731},
		{0.188, -0.885290449},
		{0.189, -0.881587347},
		{0.19, -0.877896295},
		{0.191, -0.874217165},
		{0.192, -0.87054983},
		{0.193, -0.866894167},
		{0.194, -0.863250052},
		{0.195, -0.859617364},
		{0.196, -0.855995985},
		{0.197, -0.852385798},
		{0.198, -0.848786686},
		{0.199, -0.845198535},
		{0.2, -0.841621234},
		{0.201, -0.83805467},
		{0.202, -0.834498735},
		{0.203, -0.830953321},
		{0.204, -0.827418321},
		{0.205, -0.82389363},
		{0.206, -0.820379146},
		{0.207, -0.816874766},
		{0.208, -0.813380388},
		{0.209, -0.809895915},
		{0.21, -0.806421247},
		{0.211, -0.802956288},
		{0.212, -0.799500943},
		{0.213, -0.796055117},
		{0.214, -0.792618718},
		{0.215, -0.789191653},
		{0.216, -0.785773832},
		{0.217, -0.782365165},
		{0.218, -0.778965564},
		{0.219, -0.775574943},
		{0.22, -0.772193214},
		{0.221, -0.768820293},
		{0.222, -0.765456097},
		{0.223, -0.762100541},
		{0.224, -0.758753545},
		{0.225, -0.755415026},
		{0.226, -0.752084907},
		{0.227, -0.748763107},
		{0.228, -0.745449548},
		{0.229, -0.742144154},
		{0.23, -0.738846849},
		{0.231, -0.735557557},
		{0.232, -0.732276205},
		{0.233, -0.729002718},
		{0.234, -0.725737024},
		{0.235, -0.722479052},
		{0.236, -0.71922873},
		{0.237, -0.71598599},
		{0.238, -0.71275076},
		{0.239, -0.709522974},
		{0.24, -0.706302563},
		{0.241, -0.70308946},
		{0.242, -0.6998836},
		{0.243, -0.696684917},
		{0.244, -0.693493346},
		{0.245, -0.690308824},
		{0.246, -0.687131287},
		{0.247, -0.683960672},
		{0.248, -0.680796919},
		{0.249, -0.677639965},
		{0.25, -0.67448975},
		{0.251, -0.671346215},
		{0.252, -0.6682093},
		{0.253, -0.665078946},
		{0.254, -0.661955096},
		{0.255, -0.658837693},
		{0.256, -0.655726679},
		{0.257, -0.652621998},
		{0.258, -0.649523596},
		{0.259, -0.646431416},
		{0.26, -0.643345405},
		{0.261, -0.640265509},
		{0.262, -0.637191675},
		{0.263, -0.634123849},
		{0.264, -0.631061979},
		{0.265, -0.628006014},
		{0.266, -0.624955903},
		{0.267, -0.621911596},
		{0.268, -0.618873041},
		{0.269, -0.615840189},
		{0.27, -0.612812991},
		{0.271, -0.609791399},
		{0.272, -0.606775364},
		{0.273, -0.603764838},
		{0.274, -0.600759774},
		{0.275, -0.597760126},
		{0.276, -0.594765847},
		{0.277, -0.591776891},
		{0.278, -0.588793212},
		{0.279, -0.585814766},
		{0.28, -0.582841507},
		{0.281, -0.579873392},
		{0.282, -0.576910377},
		{0.283, -0.573952419},
		{0.284, -0.570999473},
		{0.285, -0.568051498},
		{0.286, -0.565108452},
		{0.287, -0.562170292},
		{0.288, -0.559236978},
		{0.289, -0.556308467},
		{0.29, -0.55338472},
		{0.291, -0.550465695},
		{0.292, -0.547551353},
		{0.293, -0.544641655},
		{0.294, -0.54173656},
		{0.295, -0.53883603},
		{0.296, -0.535940027},
		{0.297, -0.533048511},
		{0.298, -0.530161445},
		{0.299, -0.527278791},
		{0.3, -0.524400513},
		{0.301, -0.521526572},
		{0.302, -0.518656932},
		{0.303, -0.515791557},
		{0.304, -0.512930411},
		{0.305, -0.510073457},
		{0.306, -0.507220661},
		{0.307, -0.504371986},
		{0.308, -0.501527399},
		{0.309, -0.498686864},
		{0.31, -0.495850347},
		{0.311, -0.493017814},
		{0.312, -0.490189232},
		{0.313, -0.487364565},
		{0.314, -0.484543782},
		{0.315, -0.48172685},
		{0.316, -0.478913734},
		{0.317, -0.476104403},
		{0.318, -0.473298825},
		{0.319, -0.470496968},
		{0.32, -0.467698799},
		{0.321, -0.464904288},
		{0.322, -0.462113402},
		{0.323, -0.459326111},
		{0.324, -0.456542384},
		{0.325, -0.45376219},
		{0.326, -0.450985499},
		{0.327, -0.448212281},
		{0.328, -0.445442506},
		{0.329, -0.442676144},
		{0.33, -0.439913166},
		{0.331, -0.437153541},
		{0.332, -0.434397242},
		{0.333, -0.431644239},
		{0.334, -0.428894504},
		{0.335, -0.426148008},
		{0.336, -0.423404722},
		{0.337, -0.42066462},
		{0.338, -0.417927672},
		{0.339, -0.415193851},
		{0.34, -0.412463129},
		{0.341, -0.40973548},
		{0.342, -0.407010876},
		{0.343, -0.40428929},
		{0.344, -0.401570696},
		{0.345, -0.398855066},
		{0.346, -0.396142374},
		{0.347, -0.393432594},
		{0.348, -0.3907257},
		{0.349, -0.388021666},
		{0.35, -0.385320466},
		{0.351, -0.382622075},
		{0.352, -0.379926467},
		{0.353, -0.377233617},
		{0.354, -0.374543499},
		{0.355, -0.371856089},
		{0.356, -0.369171363},
		{0.357, -0.366489294},
		{0.358, -0.363809859},
		{0.359, -0.361133034},
		{0.36, -0.358458793},
		{0.361, -0.355787114},
		{0.362, -0.353117972},
		{0.363, -0.350451343},
		{0.364, -0.347787204},
		{0.365, -0.345125531},
		{0.366, -0.342466301},
		{0.367, -0.339809491},
		{0.368, -0.337155077},
		{0.369, -0.334503036},
		{0.37, -0.331853346},
		{0.371, -0.329205984},
		{0.372, -0.326560927},
		{0.373, -0.323918153},
		{0.374, -0.32127764},
		{0.375, -0.318639364},
		{0.376, -0.316003304},
		{0.377, -0.313369439},
		{0.378, -0.310737745},
		{0.379, -0.308108202},
		{0.38, -0.305480788},
		{0.381, -0.302855481},
		{0.382, -0.300232259},
		{0.383, -0.297611102},
		{0.384, -0.294991988},
		{0.385, -0.292374896},
		{0.386, -0.289759805},
		{0.387, -0.287146694},
		{0.388, -0.284535543},
		{0.389, -0.28192633},
		{0.39, -0.279319034},
		{0.391, -0.276713637},
		{0.392, -0.274110116},
		{0.393, -0.271508452},
		{0.394, -0.268908624},
		{0.395, -0.266310613},
		{0.396, -0.263714398},
		{0.397, -0.26111996},
		{0.398, -0.258527277},
		{0.399, -0.255936332},
		{0.4, -0.253347103},
		{0.401, -0.250759572},
		{0.402, -0.248173718},
		{0.403, -0.245589523},
		{0.404, -0.243006967},
		{0.405, -0.240426031},
		{0.406, -0.237846695},
		{0.407, -0.235268941},
		{0.408, -0.232692749},
		{0.409, -0.230118101},
		{0.41, -0.227544977},
		{0.411, -0.224973358},
		{0.412, -0.222403227},
		{0.413, -0.219834564},
		{0.414, -0.21726735},
		{0.415, -0.214701568},
		{0.416, -0.212137198},
		{0.417, -0.209574223},
		{0.418, -0.207012623},
		{0.419, -0.204452382},
		{0.42, -0.201893479},
		{0.421, -0.199335898},
		{0.422, -0.19677962},
		{0.423, -0.194224628},
		{0.424, -0.191670902},
		{0.425, -0.189118426},
		{0.426, -0.186567182},
		{0.427, -0.184017151},
		{0.428, -0.181468317},
		{0.429, -0.17892066},
		{0.43, -0.176374165},
		{0.431, -0.173828813},
		{0.432, -0.171284586},
		{0.433, -0.168741468},
		{0.434, -0.16619944},
		{0.435, -0.163658486},
		{0.436, -0.161118589},
		{0.437, -0.15857973},
		{0.438, -0.156041893},
		{0.439, -0.15350506},
		{0.44, -0.150969215},
		{0.441, -0.148434341},
		{0.442, -0.14590042},
		{0.443, -0.143367435},
		{0.444, -0.14083537},
		{0.445, -0.138304208},
		{0.446, -0.135773931},
		{0.447, -0.133244524},
		{0.448, -0.130715968},
		{0.449, -0.128188248},
		{0.45, -0.125661347},
		{0.451, -0.123135248},
		{0.452, -0.120609934},
		{0.453, -0.118085389},
		{0.454, -0.115561597},
		{0.455, -0.113038541},
		{0.456, -0.110516204},
		{0.457, -0.107994569},
		{0.458, -0.105473622},
		{0.459, -0.102953344},
		{0.46, -0.100433721},
		{0.461, -0.097914734},
		{0.462, -0.095396369},
		{0.463, -0.092878609},
		{0.464, -0.090361437},
		{0.465, -0.087844838},
		{0.466, -0.085328795},
		{0.467, -0.082813292},
		{0.468, -0.080298313},
		{0.469, -0.077783842},
		{0.47, -0.075269862},
		{0.471, -0.072756358},
		{0.472, -0.070243314},
		{0.473, -0.067730713},
		{0.474, -0.06521854},
		{0.475, -0.062706778},
		{0.476, -0.060195412},
		{0.477, -0.057684425},
		{0.478, -0.055173802},
		{0.479, -0.052663527},
		{0.48, -0.050153583},
		{0.481, -0.047643956},
		{0.482, -0.045134628},
		{0.483, -0.042625585},
		{0.484, -0.04011681},
		{0.485, -0.037608288},
		{0.486, -0.035100002},
		{0.487, -0.032591937},
		{0.488, -0.030084077},
		{0.489, -0.027576406},
		{0.49, -0.025068908},
		{0.491, -0.022561568},
		{0.492, -0.02005437},
		{0.493, -0.017547298},
		{0.494, -0.015040337},
		{0.495, -0.01253347},
		{0.496, -0.010026681},
		{0.497, -0.007519956},
		{0.498, -0.005013278},
		{0.499, -0.002506631},
		{0.5, -1.39214E-16},
		{0.501, 0.002506631},
		{0.502, 0.005013278},
		{0.503, 0.007519956},
		{0.504, 0.010026681},
		{0.505, 0.01253347},
		{0.506, 0.015040337},
		{0.507, 0.017547298},
		{0.508, 0.02005437},
		{0.509, 0.022561568},
		{0.51, 0.025068908},
		{0.511, 0.027576406},
		{0.512, 0.030084077},
		{0.513, 0.032591937},
		{0.514, 0.035100002},
		{0.515, 0.037608288},
		{0.516, 0.04011681},
		{0.517, 0.042625585},
		{0.518, 0.045134628},
		{0.519, 0.047643956},
		{0.52, 0.050153583},
		{0.521, 0.052663527},
		{0.522, 0.055173802},
		{0.523, 0.057684425},
		{0.524, 0.060195412},
		{0.525, 0.062706778},
		{0.526, 0.06521854},
		{0.527, 0.067730713},
		{0.528, 0.070243314},
		{0.529, 0.072756358},
		{0.53, 0.075269862},
		{0.531, 0.077783842},
		{0.532, 0.080298313},
		{0.533, 0.082813292},
		{0.534, 0.085328795},
		{0.535, 0.087844838},
		{0.536, 0.090361437},
		{0.537, 0.092878609},
		{0.538, 0.095396369},
		{0.539, 0.097914734},
		{0.54, 0.100433721},
		{0.541, 0.102953344},
		{0.542, 0.105473622},
		{0.543, 0.107994569},
		{0.544, 0.110516204},
		{0.545, 0.113038541},
		{0.546, 0.115561597},
		{0.547, 0.118085389},
		{0.548, 0.120609934},
		{0.549, 0.123135248},
		{0.55, 0.125661347},
		{0.551, 0.128188248},
		{0.552, 0.130715968},
		{0.553, 0.133244524},
		{0.554, 0.135773931},
		{0.555, 0.138304208},
		{0.556, 0.14083537},
		{0.557, 0.143367435},
		{0.558, 0.14590042},
		{0.559, 0.148434341},
		{0.56, 0.150969215},
		{0.561, 0.15350506},
		{0.562, 0.156041893},
		{0.563, 0.15857973},
		{0.564, 0.161118589},
		{0.565, 0.163658486},
		{0.566, 0.16619944},
		{0.567, 0.168741468},
		{0.568, 0.171284586},
		{0.569, 0.173828813},
		{0.57, 0.176374165},
		{0.571, 0.17892066},
		{0.572, 0.181468317},
		{0.573, 0.184017151},
		{0.574, 0.186567182},
		{0.575, 0.189118426},
		{0.576, 0.191670902},
		{0.577, 0.194224628},
		{0.578, 0.19677962},
		{0.579, 0.199335898},
		{0.58, 0.201893479},
		{0.581, 0.204452382},
		{0.582, 0.207012623},
		{0.583, 0.209574223},
		{0.584, 0.212137198},
		{0.585, 0.214701568},
		{0.586, 0.21726735},
		{0.587, 0.219834564},
		{0.588, 0.222403227},
		{0.589, 0.224973358},
		{0.59, 0.227544977},
		{0.591, 0.230118101},
		{0.592, 0.232692749},
		{0.593, 0.235268941},
		{0.594, 0.237846695},
		{0.595, 0.240426031},
		{0.596, 0.243006967},
		{0.597, 0.245589523},
		{0.598, 0.248173718},
		{0.599, 0.250759572},
		{0.6, 0.253347103},
		{0.601, 0.255936332},
		{0.602, 0.258527277},
		{0.603, 0.26111996},
		{0.604, 0.263714398},
		{0.605, 0.266310613},
		{0.606, 0.268908624},
		{0.607, 0.271508452},
		{0.608, 0.274110116},
		{0.609, 0.276713637},
		{0.61, 0.279319034},
		{0.611, 0.28192633},
		{0.612, 0.284535543},
		{0.613, 0.287146694},
		{0.614, 0.289759805},
		{0.615, 0.292374896},
		{0.616, 0.294991988},
		{0.617, 0.297611102},
		{0.618, 0.300232259},
		{0.619, 0.302855481},
		{0.62, 0.305480788},
		{0.621, 0.308108202},
		{0.622, 0.310737745},
		{0.623, 0.313369439},
		{0.624, 0.316003304},
		{0.625, 0.318639364},
		{0.626, 0.32127764},
		{0.627, 0.323918153},
		{0.628, 0.326560927},
		{0.629, 0.329205984},
		{0.63, 0.331853346},
		{0.631, 0.334503036},
		{0.632, 0.337155077},
		{0.633, 0.339809491},
		{0.634, 0.342466301},
		{0.635, 0.345125531},
		{0.636, 0.347787204},
		{0.637, 0.350451343},
		{0.638, 0.353117972},
		{0.639, 0.355787114},
		{0.64, 0.358458793},
		{0.641, 0.361133034},
		{0.642, 0.363809859},
		{0.643, 0.366489294},
		{0.644, 0.369171363},
		{0.645, 0.371856089},
		{0.646, 0.374543499},
		{0.647, 0.377233617},
		{0.648, 0.379926467},
		{0.649, 0.382622075},
		{0.65, 0.385320466},
		{0.651, 0.388021666},
		{0.652, 0.3907257},
		{0.653, 0.393432594},
		{0.654, 0.396142374},
		{0.655, 0.398855066},
		{0.656, 0.401570696},
		{0.657, 0.40428929},
		{0.658, 0.407010876},
		{0.659, 0.40973548},
		{0.66, 0.412463129},
		{0.661, 0.415193851},
		{0.662, 0.417927672},
		{0.663, 0.42066462},
		{0.664, 0.423404722},
		{0.665, 0.426148008},
		{0.666, 0.428894504},
		{0.667, 0.431644239},
		{0.668, 0.434397242},
		{0.669, 0.437153541},
		{0.67, 0.439913166},
		{0.671, 0.442676144},
		{0.672, 0.445442506},
		{0.673, 0.448212281},
		{0.674, 0.450985499},
		{0.675, 0.45376219},
		{0.676, 0.456542384},
		{0.677, 0.459326111},
		{0.678, 0.462113402},
		{0.679, 0.464904288},
		{0.68, 0.467698799},
		{0.681, 0.470496968},
		{0.682, 0.473298825},
		{0.683, 0.476104403},
		{0.684, 0.478913734},
		{0.685, 0.48172685},
		{0.686, 0.484543782},
		{0.687, 0.487364565},
		{0.688, 0.490189232},
		{0.689, 0.493017814},
		{0.69, 0.495850347},
		{0.691, 0.498686864},
		{0.692, 0.501527399},
		{0.693, 0.504371986},
		{0.694, 0.507220661},
		{0.695, 0.510073457},
		{0.696, 0.512930411},
		{0.697, 0.515791557},
		{0.698, 0.518656932},
		{0.699, 0.521526572},
		{0.7, 0.524400513},
		{0.701, 0.527278791},
		{0.702, 0.530161445},
		{0.703, 0.533048511},
		{0.704, 0.535940027},
		{0.705, 0.53883603},
		{0.706, 0.54173656},
		{0.707, 0.544641655},
		{0.708, 0.547551353},
		{0.709, 0.550465695},
		{0.71, 0.55338472},
		{0.711, 0.556308467},
		{0.712, 0.559236978},
		{0.713, 0.562170292},
		{0.714, 0.565108452},
		{0.715, 0.568051498},
		{0.716, 0.570999473},
		{0.717, 0.573952419},
		{0.718, 0.576910377},
		{0.719, 0.579873392},
		{0.72, 0.582841507},
		{0.721, 0.585814766},
		{0.722, 0.588793212},
		{0.723, 0.591776891},
		{0.724, 0.594765847},
		{0.725, 0.597760126},
		{0.726, 0.600759774},
		{0.727, 0.603764838},
		{0.728, 0.606775364},
		{0.729, 0.609791399},
		{0.73, 0.612812991},
		{0.731, 0.615840189},
		{0.732, 0.618873041},
		{0.733, 0.621911596},
		{0.734, 0.624955903},
		{0.735, 0.628006014},
		{0.736, 0.631061979},
		{0.737, 0.634123849},
		{0.738, 0.637191675},
		{0.739, 0.640265509},
		{0.74, 0.643345405},
		{0.741, 0.646431416},
		{0.742, 0.649523596},
		{0.743, 0.652621998},
		{0.744, 0.655726679},
		{0.745, 0.658837693},
		{0.746, 0.661955096},
		{0.747, 0.665078946},
		{0.748, 0.6682093},
		{0.749, 0.671346215},
		{0.75, 0.67448975},
		{0.751, 0.677639965},
		{0.752, 0.680796919},
		{0.753, 0.683960672},
		{0.754, 0.687131287},
		{0.755, 0.690308824},
		{0.756, 0.693493346},
		{0.757, 0.696684917},
		{0.758, 0.6998836},
		{0.759, 0.70308946},
		{0.76, 0.706302563},
		{0.761, 0.709522974},
		{0.762, 0.71275076},
		{0.763, 0.71598599},
		{0.764, 0.71922873},
		{0.765, 0.722479052},
		{0.766, 0.725737024},
		{0.767, 0.729002718},
		{0.768, 0.732276205},
		{0.769, 0.735557557},
		{0.77, 0.738846849},
		{0.771, 0.742144154},
		{0.772, 0.745449548},
		{0.773, 0.748763107},
		{0.774, 0.752084907},
		{0.775, 0.755415026},
		{0.776, 0.758753545},
		{0.777, 0.762100541},
		{0.778, 0.765456097},
		{0.779, 0.768820293},
		{0.78, 0.772193214},
		{0.781, 0.775574943},
		{0.782, 0.778965564},
		{0.783, 0.782365165},
		{0.784, 0.785773832},
		{0.785, 0.789191653},
		{0.786, 0.792618718},
		{0.787, 0.796055117},
		{0.788, 0.799500943},
		{0.789, 0.802956288},
		{0.79, 0.806421247},
		{0.791, 0.809895915},
		{0.792, 0.813380388},
		{0.793, 0.816874766},
		{0.794, 0.820379146},
		{0.795, 0.82389363},
		{0.796, 0.827418321},
		{0.797, 0.830953321},
		{0.798, 0.834498735},
		{0.799, 0.83805467},
		{0.8, 0.841621234},
		{0.801, 0.845198535},
		{0.802, 0.848786686},
		{0.803, 0.852385798},
		{0.804, 0.855995985},
		{0.805, 0.859617364},
		{0.806, 0.863250052},
		{0.807, 0.866894167},
		{0.808, 0.87054983},
		{0.809, 0.874217165},
		{0.81, 0.877896295},
		{0.811, 0.881587347},
		{0.812, 0.885290449},
		{0.813, 0.889005731},
		{0.814, 0.892733324},
		{0.815, 0.896473364},
		{0.816, 0.900225986},
		{0.817, 0.903991328},
		{0.818, 0.90776953},
		{0.819, 0.911560735},
		{0.82, 0.915365088},
		{0.821, 0.919182735},
		{0.822, 0.923013826},
		{0.823, 0.926858513},
		{0.824, 0.930716949},
		{0.825, 0.934589291},
		{0.826, 0.938475698},
		{0.827, 0.942376333},
		{0.828, 0.946291358},
		{0.829, 0.950220942},
		{0.83, 0.954165253},
		{0.831, 0.958124465},
		{0.832, 0.962098754},
		{0.833, 0.966088297},
		{0.834, 0.970093277},
		{0.835, 0.974113877},
		{0.836, 0.978150286},
		{0.837, 0.982202695},
		{0.838, 0.986271299},
		{0.839, 0.990356294},
		{0.84, 0.994457883},
		{0.841, 0.998576271},
		{0.842, 1.002711665},
		{0.843, 1.006864279},
		{0.844, 1.011034328},
		{0.845, 1.015222033},
		{0.846, 1.019427618},
		{0.847, 1.023651312},
		{0.848, 1.027893346},
		{0.849, 1.032153958},
		{0.85, 1.036433389},
		{0.851, 1.040731886},
		{0.852, 1.0450497},
		{0.853, 1.049387085},
		{0.854, 1.053744302},
		{0.855, 1.058121618},
		{0.856, 1.062519302},
		{0.857, 1.066937632},
		{0.858, 1.071376889},
		{0.859, 1.075837361},
		{0.86, 1.080319341},
		{0.861, 1.084823128},
		{0.862, 1.089349028},
		{0.863, 1.093897353},
		{0.864, 1.09846842},
		{0.865, 1.103062556},
		{0.866, 1.107680092},
		{0.867, 1.112321367},
		{0.868, 1.116986728},
		{0.869, 1.121676528},
		{0.87, 1.126391129},
		{0.871, 1.131130901},
		{0.872, 1.135896221},
		{0.873, 1.140687476},
		{0.874, 1.145505061},
		{0.875, 1.15034938},
		{0.876, 1.155220847},
		{0.877, 1.160119883},
		{0.878, 1.165046922},
		{0.879, 1.170002408},
		{0.88, 1.174986792},
		{0.881, 1.18000054},
		{0.882, 1.185044128},
		{0.883, 1.190118042},
		{0.884, 1.195222781},
		{0.885, 1.200358858},
		{0.886, 1.205526796},
		{0.887, 1.210727133},
		{0.888, 1.21596042},
		{0.889, 1.221227222},
		{0.89, 1.22652812},
		{0.891, 1.231863709},
		{0.892, 1.237234599},
		{0.893, 1.242641419},
		{0.894, 1.248084811},
		{0.895, 1.253565438},
		{0.896, 1.25908398},
		{0.897, 1.264641136},
		{0.898, 1.270237622},
		{0.899, 1.275874179},
		{0.9, 1.281551566},
		{0.901, 1.287270563},
		{0.902, 1.293031976},
		{0.903, 1.298836633},
		{0.904, 1.304685385},
		{0.905, 1.310579112},
		{0.906, 1.316518718},
		{0.907, 1.322505137},
		{0.908, 1.328539329},
		{0.909, 1.334622287},
		{0.91, 1.340755034},
		{0.911, 1.346938626},
		{0.912, 1.353174155},
		{0.913, 1.359462745},
		{0.914, 1.365805563},
		{0.915, 1.372203809},
		{0.916, 1.378658729},
		{0.917, 1.385171608},
		{0.918, 1.391743779},
		{0.919, 1.398376621},
		{0.92, 1.40507156},
		{0.921, 1.411830078},
		{0.922, 1.418653706},
		{0.923, 1.425544037},
		{0.924, 1.432502721},
		{0.925, 1.439531471},
		{0.926, 1.446632067},
		{0.927, 1.453806359},
		{0.928, 1.461056269},
		{0.929, 1.468383798},
		{0.93, 1.475791028},
		{0.931, 1.483280127},
		{0.932, 1.490853355},
		{0.933, 1.498513068},
		{0.934, 1.506261723},
		{0.935, 1.514101888},
		{0.936, 1.522036242},
		{0.937, 1.530067588},
		{0.938, 1.538198859},
		{0.939, 1.546433122},
		{0.94, 1.554773595},
		{0.941, 1.563223647},
		{0.942, 1.571786817},
		{0.943, 1.580466818},
		{0.944, 1.589267557},
		{0.945, 1.59819314},
		{0.946, 1.607247892},
		{0.947, 1.616436371},
		{0.948, 1.625763386},
		{0.949, 1.635234015},
		{0.95, 1.644853627},
		{0.951, 1.654627902},
		{0.952, 1.664562861},
		{0.953, 1.674664889},
		{0.954, 1.684940768},
		{0.955, 1.69539771},
		{0.956, 1.706043397},
		{0.957, 1.716886018},
		{0.958, 1.727934322},
		{0.959, 1.739197665},
		{0.96, 1.750686071},
		{0.961, 1.762410298},
		{0.962, 1.77438191},
		{0.963, 1.786613365},
		{0.964, 1.799118107},
		{0.965, 1.811910673},
		{0.966, 1.825006821},
		{0.967, 1.838423669},
		{0.968, 1.852179859},
		{0.969, 1.866295743},
		{0.97, 1.880793608},
		{0.971, 1.895697924},
		{0.972, 1.911035648},
		{0.973, 1.926836573},
		{0.974, 1.943133751},
		{0.975, 1.959963985},
		{0.976, 1.977368428},
		{0.977, 1.99539331},
		{0.978, 2.014090812},
		{0.979, 2.033520149},
		{0.98, 2.053748911},
		{0.981, 2.074854734},
		{0.982, 2.096927429},
		{0.983, 2.12007169},
		{0.984, 2.144410621},
		{0.985, 2.170090378},
		{0.986, 2.197286377},
		{0.987, 2.226211769},
		{0.988, 2.257129244},
		{0.989, 2.290367878},
		{0.99, 2.326347874},
		{0.991, 2.365618127},
		{0.992, 2.408915546},
		{0.993, 2.45726339},
		{0.994, 2.512144328},
		{0.995, 2.575829304},
		{0.996, 2.652069808},
		{0.997, 2.747781385},
		{0.998, 2.878161739},
		{0.999, 3.090232306},
	};

        /// <summary>
        /// Returns the value of the first row whose x exceeds the argument. Example: 0.25 matches
        /// the 0.251 row. An argument of 0.999 or more matches no row, so the last row is returned.
        /// </summary>
        private double invNorm(double x)
        {
            int plmMax = probs.GetLength(0);
            for (int i = 0; i < probs.GetLength(0); i++)
            {
                if (probs[i, 0] > x)
                {
                    return probs[i, 1];
                }
            }
            return probs[plmMax - 1, 1];
        }

        /// <summary>
        /// Draws a uniform number from [0, 1), looks up its table value, scales it by sigma, shifts
        /// it by mean and rounds with Math.Round's default round-half-to-even. Example: mean 100,
        /// sigma 10 and value 1.28 give 113. Negative results become 0.
        /// </summary>
        private double Ivnorm(double mean, double sigma)
		{
			double r = random.NextDouble();
            double norm = invNorm(r);
            double q = Math.Round(norm * sigma + mean);
            if (q < 0)
            {
                q = 0;
            }
            return q;
		}
	}
}
