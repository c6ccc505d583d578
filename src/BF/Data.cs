using System.Collections.Generic;
using UnityEngine;

namespace BF
{
    /// <summary>
    /// Master data: the card table, costs, skills, decks, COM opponents and the game's settings. Read
    /// from JSON by Load, which links references by id and sets Instance.
    /// </summary>
    public class Data
    {
        public static Data Instance;

        /// <summary>
        /// A date, compared between versus players.
        /// </summary>
        public string version;
        public string campainURL;
        public string termsURL;
        public string privacyPolicyURL;
        public string lawURL;
        /// <summary>
        /// The game's page in the store, opened when the other versus player has a newer version.
        /// </summary>
        public string storeURL;
        public string mailAddress;
        public string mailSubject;
        /// <summary>
        /// The farthest, in metres, two players may be apart to find each other's rooms.
        /// </summary>
        public double gpsDistance;
        /// <summary>
        /// Life gained by a buddy call.
        /// </summary>
        public int buddyGiftHeal;
        /// <summary>
        /// Each fighter's starting life, hand and gauge.
        /// </summary>
        public int life;
        public int startDrawNum;
        public int startChargeNum;
        /// <summary>
        /// Names of worlds and attributes; a card's ids count from 1.
        /// </summary>
        public List<Data.World> worlds;
        public List<Data.CardAttribute> attributes;
        public List<Data.Card> cards;
        public List<Data.Cost> costs;
        public List<Data.Skill> skills;
        public List<Data.Deck> decks;
        public List<Data.COM> coms;
        public Data.RewardCard[] rewards;

        public class World
        {
            public int id;
            public string displayName;
        }

        public class CardAttribute
        {
            public int id;
            public string displayName;
        }

        public class AssetData
        {
            public enum Type
            {
                Monster3D,
            }

            public string bundleName;
            public string assetName;
            public string frameName;
            public string boostName;
            public List<Data.AssetData.Type> types;
        }

        public class Card
        {
            public enum Type
            {
                None,
                Flag,
                Monster,
                SpecialMonster,
                Item,
                Magic,
                Special,
            }

            /// <summary>
            /// What must be paid to call, cast or equip the card: the effects of the cost with this id.
            /// </summary>
            public class Cost
            {
                public enum Type
                {
                    Call,
                    Cast,
                    Equip,
                }

                public Data.Card.Cost.Type type;
                public int id;
                public Data.Cost data;
            }

            public int id;
            public string name;
            public Data.Card.Type type;
            public SBoostParam param;
            public int[] worldIDs;
            public int[] attributeIDs;
            public Data.Card.Cost[] costs;
            public Data.SkillContainer[] skills;
            /// <summary>
            /// Flags only: the fighter's monster size limit.
            /// </summary>
            public int monsterSizeLimit;
            public string[] AIpoints;
            public Data.AssetData asset;
            public string attackType;
            public string[] descriptions;
            public string illustrator;
        }

        public class Cost
        {
            public int id;
            public string label;
            public string[] descriptions;
            public Data.Effect[] effects;
        }

        /// <summary>
        /// One step of a skill or cost: a condition, a selection, an action or a block marker.
        /// Selections and the actions that use them share a targetID.
        /// </summary>
        public class Effect
        {
            public enum Type
            {
                NOP,
                AddFighterSkill,
                AddSkill,
                BackToHand,
                BeginNeed,
                BeginSelect,
                BoostDefense,
                BoostInThisBattle,
                BoostInThisTurn,
                BoostOffense,
                BoostSize,
                BoostStrike,
                CallOnMeWithNoCost,
                Card,
                CardNumGreaterEqualN,
                CardNumLessEqualN,
                CauseSkill,
                ChargeFromDeckN,
                CountUpUse,
                DamageFighterN,
                DamageFighterNoReduceN,
                DamageFighterRefineNum,
                Destroy,
                DisableDestroyByCardEffect,
                DrawN,
                Drop,
                EndIf,
                EndNeed,
                EndSelect,
                Fighter,
                FighterLifeGreaterEqualN,
                FighterLifeLessEqualN,
                HealFighterN,
                HealFighterRefineNum,
                IfDone,
                InAttackPhase,
                InBattle,
                InCollaborateAttack,
                InFightersTurn,
                InSoloAttack,
                InvalidateAttack,
                IsCallCardsSelected,
                IsCardsSelected,
                IsSelectedCardsInRefine,
                Move,
                PayGauges,
                PayLifeN,
                Position,
                RefineCardsTarget,
                RestToStand,
                SelectCallCardAndPosGreaterEqualN,
                SelectCallCardAndPosLessEqualN,
                SelectCallCardAndPosN,
                SelectCallCardGreaterEqualN,
                SelectCallCardLessEqualN,
                SelectCallCardN,
                SelectCardGreaterEqualN,
                SelectCardLessEqualN,
                SelectCardN,
                SelectPayGaugesN,
                SoulIn,
                SoulInFromDeckN,
                StandToRest,
                ThisUseNumLessEqualNAtTurn,
                UseNumLessEqualNAtTurn,
            }

            /// <summary>
            /// Whom the effect concerns, seen from the skill's user.
            /// </summary>
            public enum Fighter
            {
                You,
                Another,
            }

            public Data.Effect.Type type;
            public Data.Effect.Fighter fighter;
            public int intParam;
            public string strParam;
            public int targetID;
            public Data.CardRefineContainer[] refines;
            public Stage.Position[] positions;
            public Data.SkillContainer[] skills;
            /// <summary>
            /// Above 0: the skill's effect is played.
            /// </summary>
            public int playEffect;
        }

        public class Skill
        {
            /// <summary>
            /// Keywords the engine acts on.
            /// </summary>
            public enum Type
            {
                None,
                ChangeEquip,
                ChangeToItem,
                CounterAttack,
                DShare,
                FinalChangeToItem,
                Install,
                ItemIgnoreCenter,
                Move,
                MultiAttack,
                Penetrate,
                SoulGuard,
                SpiralDShare,
            }

            public enum Usage
            {
                None,
                Call,
                Cast,
                CounterCast,
                Equip,
                Launch,
                CounterLaunch,
                Auto,
                Persistant,
                Special,
            }

            public enum EvokeEvent
            {
                None,
                Always,
                TurnStart,
                MainPhaseStart,
                AttackPhaseStart,
                AttackPhaseEnd,
                FinalPhaseStart,
                TurnEnd,
                BattleStart,
                BattleEnd,
                AttackStart,
                AttackEnd,
                DefendStart,
                DefendEnd,
                CardBattleStart,
                CardBattleEnd,
                StrikeEnemy,
                CardDestroyed,
                DestroyMonster,
                CardCall,
                CardAppear,
                CardInstall,
                CardEquip,
            }

            public int id;
            /// <summary>
            /// Names the skill for use counts; copies of a card share it.
            /// </summary>
            public string label;
            public string displayName;
            public string[] descriptions;
            public string[] descriptionsBeforeCost;
            public string[] iconExplains;
            public string[] AIpoints;
            public Data.Skill.Usage usage;
            public Data.Skill.Type type;
            /// <summary>
            /// The events that offer the skill; none means it is offered at any timing.
            /// </summary>
            public Data.Skill.EvokeEvent[] evokeEvents;
            /// <summary>
            /// Conditions for the skill to be offered.
            /// </summary>
            public Data.Effect[] evokeEffects;
            /// <summary>
            /// Conditions and selections made when the skill is used.
            /// </summary>
            public Data.Effect[] declareEffects;
            /// <summary>
            /// What the skill does when it resolves.
            /// </summary>
            public Data.Effect[] resolveEffects;
            public Data.AssetData asset;
            public string[] exclusiveGroups;
            public string group;
            public Data.SkillContainer[] skills;
            public int[] intParams;
        }

        /// <summary>
        /// Which cards of which zone an effect may concern, narrowed by all the conditions.
        /// </summary>
        public class CardRefine
        {
            public enum Fighter
            {
                You,
                Another,
            }

            public enum Position
            {
                Field,
                Attacker,
                Defender,
                Battle,
                Item,
                Monster,
                Center,
                Left,
                Right,
                MonsterAndItem,
                Deck,
                Magic,
                Drop,
                Gauge,
                Hand,
            }

            public class Condition
            {
                public enum Type
                {
                    ThisCard,
                    OtherCard,
                    IgnoreCard,
                    Size,
                    SizeGreaterEqual,
                    SizeLessEqual,
                    Attr,
                    SkillType,
                    Skill,
                    Monster,
                    Stand,
                    Rest,
                }

                public Data.CardRefine.Condition.Type type;
                public int intParam;
                public int[] attrIDs;
                public Data.Skill.Type[] skillTypes;
                public Data.SkillContainer[] skills;
                public Data.CardContainer[] ignoreCards;
            }

            public Data.CardRefine.Fighter fighter;
            public Data.CardRefine.Position position;
            public Data.CardRefine.Condition[] conditions;
        }

        /// <summary>
        /// A card by id, with its table index and record once loaded. An index below 0 is not linked.
        /// </summary>
        public class CardContainer
        {
            public int id;
            public int index = -1;
            public int num;
            public Data.Card data;
        }

        public class SkillContainer
        {
            public int id;
            public Data.Skill data;
        }

        /// <summary>
        /// A refine written in place.
        /// </summary>
        public class CardRefineContainer
        {
            public int id;
            public Data.CardRefine data;
        }

        public class Deck
        {
            public int id;
            /// <summary>
            /// Names the deck's character in asset names.
            /// </summary>
            public string dataName;
            public string displayName;
            public string luminize;
            /// <summary>
            /// Above 0: the player may choose the deck.
            /// </summary>
            public int playerUse;
            /// <summary>
            /// Card ids of the flag and the buddy; their table indexes once loaded.
            /// </summary>
            public int flagID;
            public int buddyID;
            public int flagDataID;
            public int buddyDataID;
            public Data.CardContainer[] cards;

            /// <summary>
            /// The asset bundles holding the art of the deck's cards.
            /// </summary>
            public IEnumerable<string> GetBundleNames()
            {
                List<Data.Card> all = new List<Data.Card> { Data.Instance.cards[this.flagDataID], Data.Instance.cards[this.buddyDataID] };
                foreach(Data.CardContainer cc in this.cards) all.Add(cc.data);
                List<string> result = new List<string>();
                foreach(Data.Card card in all)
                {
                    string name = card.asset.bundleName;
                    if(!string.IsNullOrEmpty(name) && !result.Contains(name)) result.Add(name);
                }
                return result;
            }
        }

        /// <summary>
        /// A computer opponent: its deck, and the name of its AI flow asset.
        /// </summary>
        public class COM
        {
            public int id;
            public string dataName;
            public string displayName;
            public int deckID;
            public Data.Deck deck;
        }

        public class RewardCard
        {
            public int id;
            public string dataName;
            public string displayName;
            public string description;
            /// <summary>
            /// Friends needed to receive it.
            /// </summary>
            public int needNum;
        }

        /// <summary>
        /// A tutorial battle: its flow graph ("Tutorial/(dataName).prefab" in the Tutorial bundle),
        /// which drives the battle.
        /// </summary>
        public class Tutorial
        {
            public string dataName;
        }

        /// <summary>
        /// The table index of the card with this id, or -1.
        /// </summary>
        public int FindCard(int id)
        {
            return this.cards.FindIndex(c => c.id == id);
        }

        /// <summary>
        /// Reads master data from JSON and makes it the Instance.
        /// </summary>
        public static Data Load(string json)
        {
            Data data = JsonUtility.FromJson<Data>(json);
            data.Link();
            Data.Instance = data;
            return data;
        }

        /// <summary>
        /// Fills each reference's record from its id, and gives every card and skill an asset.
        /// </summary>
        private void Link()
        {
            foreach(Data.Cost cost in this.costs) this.Link(cost.effects);
            foreach(Data.Skill skill in this.skills)
            {
                if(skill.asset == null) skill.asset = new Data.AssetData();
                this.Link(skill.evokeEffects);
                this.Link(skill.declareEffects);
                this.Link(skill.resolveEffects);
                this.Link(skill.skills);
            }
            foreach(Data.Card card in this.cards)
            {
                if(card.asset == null) card.asset = new Data.AssetData();
                this.Link(card.skills);
                if(card.costs == null) continue;
                foreach(Data.Card.Cost cost in card.costs)
                {
                    cost.data = this.costs.Find(c => c.id == cost.id);
                }
            }
            foreach(Data.Deck deck in this.decks)
            {
                deck.flagDataID = this.FindCard(deck.flagID);
                deck.buddyDataID = this.FindCard(deck.buddyID);
                this.Link(deck.cards);
            }
            foreach(Data.COM com in this.coms)
            {
                com.deck = this.decks.Find(d => d.id == com.deckID);
            }
        }

        private void Link(Data.Effect[] effects)
        {
            if(effects == null) return;
            foreach(Data.Effect effect in effects)
            {
                this.Link(effect.skills);
                if(effect.refines == null) continue;
                foreach(Data.CardRefineContainer crc in effect.refines)
                {
                    if(crc.data == null || crc.data.conditions == null) continue;
                    foreach(Data.CardRefine.Condition con in crc.data.conditions)
                    {
                        this.Link(con.skills);
                        this.Link(con.ignoreCards);
                    }
                }
            }
        }

        private void Link(Data.SkillContainer[] skills)
        {
            if(skills == null) return;
            foreach(Data.SkillContainer sc in skills)
            {
                sc.data = this.skills.Find(s => s.id == sc.id);
            }
        }

        private void Link(Data.CardContainer[] cards)
        {
            if(cards == null) return;
            foreach(Data.CardContainer cc in cards)
            {
                cc.index = this.FindCard(cc.id);
                cc.data = cc.index < 0 ? null : this.cards[cc.index];
            }
        }
    }
}
