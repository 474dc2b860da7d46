// Part of the game server's stand-in: items. Floor items from the settings lie on the island; a
// character picks them up (worn or into its backpack), uses, equips, unequips, moves and drops them,
// and the others are told what lies on the floor and who took or dropped what. Items travel through
// the client's own item classes and their Serialize.
using System;
using System.Collections.Generic;
using System.Linq;
using NetworkShared;
using NetworkShared.Attributes;
using NetworkShared.Packets.ServerClient;
using Networkshared.Packets.ClientServer;
using Networkshared.Packets.ServerClient;
using UnityEngine;

namespace Renredor.Servidor.Handlers
{
    /// <summary>One stack lying on the floor, its y on the ground.</summary>
    public sealed class FloorItem
    {
        public string Id;
        public ItemStack Stack;
        public Position Position;
    }

    [HandlerRegister(PacketType.SceneItemStatusRequest)]
    public sealed class SceneItemStatusHandler : IPacketHandler
    {
        private readonly GameServer _server;
        private List<FloorItem> _floor;
        private int _lastId;

        public SceneItemStatusHandler(GameServer server) { _server = server; }

        /// <summary>Laid on first use, once the island exists, each on a column of its own.</summary>
        public List<FloorItem> Floor
        {
            get
            {
                if (_floor != null) return _floor;
                var laid = new List<FloorItem>();
                foreach (FloorItemSettings f in _server.Settings.Items.Floor)
                    laid.Add(New(new ItemStack(f, f.Quantity), Ground(_server, f.X, f.Z, laid.Select(i => i.Position))));
                return _floor = laid;
            }
        }

        /// <summary>
        /// The ground of the dry column nearest to the one x and z columns away from where players
        /// first stand (the dry column nearest the island's middle), and not taken.
        /// </summary>
        public static Position Ground(GameServer server, int x, int z, IEnumerable<Position> taken = null)
        {
            MapHandler map = server.Part<MapHandler>();
            int[] l = map.Limits;
            (int ox, int oz) = Nearest(map, (l[0] + l[3]) / 2, (l[2] + l[5]) / 2, (_, _) => true);
            (int gx, int gz) = Nearest(map, ox + x, oz + z, (cx, cz) => taken == null || !taken.Any(p => Math.Floor(p.X) == cx && Math.Floor(p.Z) == cz));
            return new Position(gx + 0.5f, map.GroundTop(gx, gz).Value, gz + 0.5f);
        }

        private static (int, int) Nearest(MapHandler map, int cx, int cz, Func<int, int, bool> free)
        {
            int[] l = map.Limits;
            for (int r = 0; r <= l[3] - l[0] + l[5] - l[2]; r++)
                for (int x = cx - r; x <= cx + r; x++)
                    for (int z = cz - r; z <= cz + r; z++)
                        if (Math.Max(Math.Abs(x - cx), Math.Abs(z - cz)) == r && map.GroundTop(x, z) != null && free(x, z)) return (x, z);
            throw new InvalidOperationException("The island has no dry ground to lay an item on.");
        }

        private FloorItem New(ItemStack stack, Position at) => new FloorItem { Id = "F" + ++_lastId, Stack = stack, Position = at };

        public FloorItem Lay(ItemStack stack, Position at)
        {
            FloorItem item = New(stack, at);
            Floor.Add(item);
            return item;
        }

        public void Handle(INetPacket iNetPacket, int connectionId) => _server.Send(connectionId, new Net_OnSceneItemStatus
        {
            ItemList = Floor.Select(f => new SceneItemNetDto
            {
                Id = f.Id, ItemId = f.Stack.Item.Id, Quantity = f.Stack.Quantity, Position = f.Position, Item = ItemPickUpHandler.Make(f.Stack),
            }).ToArray(),
        });
    }

    [HandlerRegister(PacketType.ItemStatusRequest)]
    public sealed class ItemStatusHandler : IPacketHandler
    {
        private readonly GameServer _server;
        public ItemStatusHandler(GameServer server) { _server = server; }

        public void Handle(INetPacket iNetPacket, int connectionId) => _server.Send(connectionId, new Net_OnItemStatus
        {
            ItemList = _server.Settings.Items.World.Select(w => new ItemNetDto
            {
                Id = w.Id, Name = w.Name, Description = w.Description, Position = SceneItemStatusHandler.Ground(_server, w.X, w.Z),
            }).ToArray(),
        });
    }

    /// <summary>Every item action; the reply carries what each client path reads (see each action).</summary>
    [HandlerRegister(PacketType.ItemPickUpRequest)]
    public sealed class ItemPickUpHandler : IPacketHandler
    {
        private const int BackpackSlot = (int)EquipmentSlot.Backpack;
        private readonly GameServer _server;
        public ItemPickUpHandler(GameServer server) { _server = server; }

        private SceneItemStatusHandler FloorPart => _server.Part<SceneItemStatusHandler>();

        public void Handle(INetPacket iNetPacket, int connectionId)
        {
            var r = (Net_ItemPickUpRequest)iNetPacket;
            if (!_server.Sessions.TryGetValue(connectionId, out Session s) || !s.InWorld || s.Character == null) return;
            string refusal = r.ActionType switch
            {
                ActionType.PickUpAndEquipItem or ActionType.PickUpAtOwnerContainer => PickUp(s, r),
                ActionType.Use => Use(s, r),
                ActionType.Equip => Equip(s, r),
                ActionType.Unequip => Unequip(s, r),
                ActionType.Drop => Drop(s, r),
                ActionType.DropEquipped => DropEquipped(s, r),
                ActionType.Move => Move(s, r),
                _ => null,
            };
            if (refusal != null)
            {
                Console.WriteLine($"[server] {s.Character.Name}: {r.ActionType} refused: {refusal}");
                _server.Send(connectionId, new Net_OnServerMessage { Message = refusal });
            }
        }

        /// <summary>
        /// Worn when its slot is free or holds the same stack with room; otherwise into the backpack
        /// (answered as PickUpAtOwnerContainer). Quantity: what stays on the floor.
        /// </summary>
        private string PickUp(Session s, Net_ItemPickUpRequest r)
        {
            CharacterRecord c = s.Character;
            FloorItem f = FloorPart.Floor.Find(i => i.Id == r.itemId);
            if (f == null) return "That item is no longer there.";
            ItemSettings item = f.Stack.Item;
            ItemStack bag = c.Equipment[BackpackSlot];
            int slot = -1, taken = 0;
            ActionType done = ActionType.PickUpAndEquipItem;
            ItemStack worn = null;
            if (r.ActionType == ActionType.PickUpAndEquipItem && SlotOf(item) is int e)
            {
                worn = c.Equipment[e];
                if (worn == null)
                    c.Equipment[e] = worn = new ItemStack(item, taken = Math.Min(f.Stack.Quantity, ItemStack.Max(item)), f.Stack.Contents);
                else if (worn.Item.Id == item.Id)
                    worn.Quantity += taken = Math.Min(f.Stack.Quantity, ItemStack.Max(item) - worn.Quantity);
                slot = e;
            }
            if (taken == 0)
            {
                if (bag == null)
                    return worn != null ? $"You already have {worn.Item.Name} equipped and no backpack to store {item.Name}." : $"You need a backpack to pick up {item.Name}.";
                if (item.Type == nameof(ContainerItem)) return $"You are already wearing {bag.Item.Name}. Drop it to pick up this one.";
                taken = Store(bag.Contents, f.Stack, f.Stack.Quantity, out slot);
                if (taken == 0) return $"Your backpack is full: you can't pick up {item.Name}.";
                done = ActionType.PickUpAtOwnerContainer;
                worn = new ItemStack(item, taken, f.Stack.Contents);
            }
            f.Stack.Quantity -= taken;
            Tell(s, new Net_OnItemPickUp
            {
                SceneItemId = f.Id, ItemId = done == ActionType.PickUpAtOwnerContainer ? bag.Item.Id : item.Id, Quantity = f.Stack.Quantity,
                Position = f.Position, ActionType = done, Item = Make(worn), NewItemSlotIndex = slot, CurrentItemSlotIndex = -1,
            }, everyone: true);
            if (done == ActionType.PickUpAtOwnerContainer) Content(s, bag);
            if (f.Stack.Quantity <= 0)
            {
                FloorPart.Floor.Remove(f);
                _server.SendToPlayers(new Net_OnDeleteSceneEntity { EntityId = f.Id, EntityType = EntityType.Item });
            }
            return null;
        }

        /// <summary>
        /// One of a potion, whose health or mana the character gains (everyone is told); SceneItemId:
        /// the container, NewItemSlotIndex: the slot, Item.Quantity: what is left.
        /// </summary>
        private string Use(Session s, Net_ItemPickUpRequest r)
        {
            CharacterRecord c = s.Character;
            ItemStack bag = Container(c, r.containerItemId);
            ItemStack used = At(bag?.Contents, r.CurrentItemSlotIndex);
            if (used == null) return "There is nothing to use in that slot.";
            if (!used.Item.Type.Contains("Potion")) return $"{used.Item.Name} can't be used.";
            if (--used.Quantity <= 0) bag.Contents[r.CurrentItemSlotIndex] = null;
            Tell(s, new Net_OnItemPickUp
            {
                SceneItemId = bag.Item.Id, ItemId = used.Item.Id, Quantity = used.Quantity, ActionType = ActionType.Use, Item = Make(used),
                NewItemSlotIndex = r.CurrentItemSlotIndex, CurrentItemSlotIndex = r.CurrentItemSlotIndex,
            }, everyone: false);
            if (used.Item.Type == nameof(HealthPotionItem))
            {
                c.Health = Math.Min(c.Health + used.Item.HealthAmount, c.MaxHealth);
                _server.SendToPlayers(HealthHandler.HealthOf(c));
            }
            else if (used.Item.Type == nameof(ManaPotionItem))
            {
                c.Mana = Math.Min(c.Mana + used.Item.ManaAmount, c.MaxMana);
                _server.SendToPlayers(HealthHandler.ManaOf(c));
            }
            return null;
        }

        /// <summary>From a backpack slot to its equipment slot; ItemId: the container, NewItemSlotIndex: the backpack slot.</summary>
        private string Equip(Session s, Net_ItemPickUpRequest r)
        {
            CharacterRecord c = s.Character;
            ItemStack bag = Container(c, r.containerItemId);
            int from = r.CurrentItemSlotIndex;
            ItemStack item = At(bag?.Contents, from);
            if (item == null) return "There is nothing to equip in that slot.";
            if (!(SlotOf(item.Item) is int e)) return $"{item.Item.Name} can't be equipped.";
            ItemStack worn = c.Equipment[e];
            if (worn == null)
            {
                c.Equipment[e] = worn = item;
                bag.Contents[from] = null;
            }
            else if (worn.Item.Id == item.Item.Id && worn.Quantity < ItemStack.Max(item.Item))
            {
                int moved = Math.Min(item.Quantity, ItemStack.Max(item.Item) - worn.Quantity);
                worn.Quantity += moved;
                if ((item.Quantity -= moved) <= 0) bag.Contents[from] = null;
            }
            else return $"You already have {worn.Item.Name} equipped. Unequip it first.";
            Tell(s, new Net_OnItemPickUp
            {
                SceneItemId = "", ItemId = bag.Item.Id, Quantity = worn.Quantity, ActionType = ActionType.Equip, Item = Make(worn),
                NewItemSlotIndex = from, CurrentItemSlotIndex = from,
            }, everyone: false);
            Content(s, bag);
            return null;
        }

        /// <summary>Into the worn backpack, at the slot asked for when it is free; the whole stack or nothing.</summary>
        private string Unequip(Session s, Net_ItemPickUpRequest r)
        {
            CharacterRecord c = s.Character;
            int e = r.CurrentItemSlotIndex;
            ItemStack worn = At(c.Equipment, e);
            if (worn == null) return "Nothing is worn there.";
            ItemStack bag = c.Equipment[BackpackSlot];
            if (bag == null || e == BackpackSlot) return $"You can't unequip {worn.Item.Name}: you have no backpack.";
            int slot = r.NewItemSlotIndex;
            if (At(bag.Contents, slot) == null && slot >= 0 && slot < bag.Contents.Length) bag.Contents[slot] = worn;
            else if (Room(bag.Contents, worn.Item) < worn.Quantity) return $"You can't unequip {worn.Item.Name}: your backpack is full.";
            else Store(bag.Contents, worn, worn.Quantity, out slot);
            c.Equipment[e] = null;
            Tell(s, new Net_OnItemPickUp
            {
                SceneItemId = "", ItemId = bag.Item.Id, Quantity = worn.Quantity, ActionType = ActionType.Unequip, Item = Make(worn),
                NewItemSlotIndex = slot, CurrentItemSlotIndex = e,
            }, everyone: false);
            Content(s, bag);
            return null;
        }

        /// <summary>
        /// A backpack slot's stack, or the worn backpack itself (itemId = containerItemId), to the floor at
        /// the character's feet; ItemId: the container, NewItemSlotIndex: the slot or -1 for the backpack.
        /// </summary>
        private string Drop(Session s, Net_ItemPickUpRequest r)
        {
            CharacterRecord c = s.Character;
            ItemStack worn = c.Equipment[BackpackSlot];
            if (worn != null && r.itemId == worn.Item.Id && r.containerItemId == worn.Item.Id)
            {
                c.Equipment[BackpackSlot] = null;
                FloorItem dropped = AtFeet(c, worn);
                Tell(s, new Net_OnItemPickUp
                {
                    SceneItemId = dropped.Id, ItemId = worn.Item.Id, Quantity = worn.Quantity, Position = dropped.Position, ActionType = ActionType.Drop,
                    Item = Make(worn), NewItemSlotIndex = -1, CurrentItemSlotIndex = BackpackSlot,
                }, everyone: true);
                return null;
            }
            ItemStack bag = Container(c, r.containerItemId);
            int slot = r.CurrentItemSlotIndex;
            ItemStack item = At(bag?.Contents, slot);
            if (item == null) return "There is nothing to drop in that slot.";
            bag.Contents[slot] = null;
            FloorItem f = AtFeet(c, item);
            Tell(s, new Net_OnItemPickUp
            {
                SceneItemId = f.Id, ItemId = bag.Item.Id, Quantity = item.Quantity, Position = f.Position, ActionType = ActionType.Drop,
                Item = Make(item), NewItemSlotIndex = slot, CurrentItemSlotIndex = slot,
            }, everyone: true);
            Content(s, bag);
            return null;
        }

        /// <summary>A worn stack to the floor; its slot is the item's own (Item.EquipmentSlot).</summary>
        private string DropEquipped(Session s, Net_ItemPickUpRequest r)
        {
            CharacterRecord c = s.Character;
            int e = r.CurrentItemSlotIndex;
            ItemStack worn = At(c.Equipment, e);
            if (worn == null) return "Nothing is worn there.";
            c.Equipment[e] = null;
            FloorItem f = AtFeet(c, worn);
            Tell(s, new Net_OnItemPickUp
            {
                SceneItemId = f.Id, ItemId = worn.Item.Id, Quantity = worn.Quantity, Position = f.Position, ActionType = ActionType.DropEquipped,
                Item = Make(worn), NewItemSlotIndex = -1, CurrentItemSlotIndex = e,
            }, everyone: true);
            return null;
        }

        /// <summary>Inside a container: to an empty slot, onto the same stack as far as it fits, or swapped.</summary>
        private string Move(Session s, Net_ItemPickUpRequest r)
        {
            ItemStack bag = Container(s.Character, r.containerItemId);
            int from = r.CurrentItemSlotIndex, to = r.NewItemSlotIndex;
            ItemStack moving = At(bag?.Contents, from);
            if (moving == null || to < 0 || to >= bag.Contents.Length || to == from) return "There is nothing to move in that slot.";
            ItemStack there = bag.Contents[to];
            if (there != null && there.Item.Id == moving.Item.Id && ItemStack.Max(there.Item) > 1)
            {
                int moved = Math.Min(moving.Quantity, ItemStack.Max(there.Item) - there.Quantity);
                there.Quantity += moved;
                if ((moving.Quantity -= moved) <= 0) bag.Contents[from] = null;
            }
            else (bag.Contents[from], bag.Contents[to]) = (there, moving);
            Tell(s, new Net_OnItemPickUp
            {
                SceneItemId = "", ItemId = bag.Item.Id, Quantity = moving.Quantity, ActionType = ActionType.Move, Item = Make(moving),
                NewItemSlotIndex = to, CurrentItemSlotIndex = from,
            }, everyone: false);
            Content(s, bag);
            return null;
        }

        private void Tell(Session s, Net_OnItemPickUp reply, bool everyone)
        {
            reply.CharacterId = s.Character.Id;
            Console.WriteLine($"[server] {s.Character.Name}: {reply.ActionType} {reply.Item.Quantity} {reply.Item.Name}");
            _server.Send(s.PeerId, reply);
            if (everyone) _server.SendToPlayers(reply, s.PeerId);
        }

        private void Content(Session s, ItemStack container) =>
            _server.Send(s.PeerId, new Net_OnContainerContent { Container = (ContainerItem)Make(container) });

        private FloorItem AtFeet(CharacterRecord c, ItemStack stack)
        {
            float y = _server.Part<MapHandler>().GroundTop((int)Math.Floor(c.X), (int)Math.Floor(c.Z)) ?? c.Y - MovementHandler.OverTheGround;
            return FloorPart.Lay(stack, new Position(c.X, y, c.Z));
        }

        private static int? SlotOf(ItemSettings item) =>
            Enum.TryParse(item.Slot, out EquipmentSlot slot) ? (int)slot : null;

        private static ItemStack At(ItemStack[] slots, int i) => slots != null && i >= 0 && i < slots.Length ? slots[i] : null;

        /// <summary>The worn backpack when the id names it: no container can go into a backpack, so it is the only one open.</summary>
        private static ItemStack Container(CharacterRecord c, string id) =>
            c.Equipment[BackpackSlot] is ItemStack bag && bag.Item.Id == id ? bag : null;

        /// <summary>How many of the item still fit: the room on its stacks and a stack per empty slot.</summary>
        private static int Room(ItemStack[] slots, ItemSettings item) =>
            slots.Sum(i => i == null ? ItemStack.Max(item) : i.Item.Id == item.Id ? Math.Max(ItemStack.Max(item) - i.Quantity, 0) : 0);

        /// <summary>Up to quantity onto the item's stacks, then into empty slots; how many went in, and the first slot used.</summary>
        private static int Store(ItemStack[] slots, ItemStack stack, int quantity, out int first)
        {
            first = -1;
            int left = quantity, max = ItemStack.Max(stack.Item);
            for (int pass = 0; pass < 2 && left > 0; pass++)
                for (int i = 0; i < slots.Length && left > 0; i++)
                {
                    int n;
                    if (pass == 0 && slots[i] != null && slots[i].Item.Id == stack.Item.Id && (n = Math.Min(left, max - slots[i].Quantity)) > 0)
                        slots[i].Quantity += n;
                    else if (pass == 1 && slots[i] == null)
                        slots[i] = new ItemStack(stack.Item, n = Math.Min(left, max), stack.Contents);
                    else continue;
                    left -= n;
                    if (first < 0) first = i;
                }
            return quantity - left;
        }

        /// <summary>The client's item for a stack; a container's empty slots stay empty.</summary>
        public static Item Make(ItemStack stack)
        {
            ItemSettings d = stack.Item;
            Item item = d.Type switch
            {
                nameof(ContainerItem) => new ContainerItem
                {
                    SlotQuantity = d.Slots, Items = stack.Contents.Select(i => i == null ? null : Make(i)).ToArray(),
                },
                nameof(BootsItem) => new BootsItem { Speed = d.Speed },
                // The projectile is named by its Resources path, as WeaponItem writes it.
                nameof(WeaponItem) => new WeaponItem
                {
                    Damage = d.Damage, WeaponType = Enum.Parse<WeaponType>(d.WeaponType), ManaRequired = d.ManaRequired, Range = d.Range,
                    ProjectilePrefab = string.IsNullOrEmpty(d.Projectile) ? null : new Projectile { name = d.Projectile },
                },
                nameof(EquipmentItem) => new EquipmentItem(),
                nameof(HealthPotionItem) => new HealthPotionItem { HealthAmount = d.HealthAmount },
                nameof(ManaPotionItem) => new ManaPotionItem { ManaAmount = d.ManaAmount },
                nameof(ItemPotion) => new ItemPotion(),
                _ => new Item(),
            };
            (item.ID, item.ItemCode, item.Name, item.Description) = (d.Id, d.ItemCode, d.Name, d.Description);
            (item.Consumable, item.Acumulable, item.MaxAcumulable, item.Quantity) = (d.Consumable, d.Acumulable, d.MaxAcumulable, stack.Quantity);
            // The icon is named by its Resources path, as Item writes it.
            item.Icon = string.IsNullOrEmpty(d.Icon) ? null : Sprite.Blank(d.Icon);
            if (item is EquipmentItem equipment)
                (equipment.EquipmentSlot, equipment.ArmorModifier, equipment.DamageModifier) = (Enum.Parse<EquipmentSlot>(d.Slot), d.ArmorModifier, d.DamageModifier);
            return item;
        }
    }
}
