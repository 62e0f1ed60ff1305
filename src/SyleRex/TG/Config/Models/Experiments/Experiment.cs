/*
 * Models an A/B test config item and decides whether the local user takes part in it and which
 * variant they get. UpdateParticipation first runs CheckAvailable, which checks the end date,
 * start date, config variables, minimum version and mutual exclusions against the other items. It
 * then runs an optional custom check, an exposure roll and a variant roll. LoadParticipation
 * restores a saved decision from ParticipateData, and GetParticipationData writes it back as JSON
 * with Variant and DeletedFromServer keys. The deletedFromServer flag overrides the reported state
 * to PAST_DUE, and once PARTICIPATE or NOT_PARTICIPATE is reached, later updates never re-roll it.
 */
using Newtonsoft.Json;
using SyleRex.TG.Core;
using System;
using System.Collections.Generic;
using MiniJSON;
using Newtonsoft.Json.Linq;
using SyleRex.TG.Mediator.Config;
using SyleRex.TG.Tools;
using UnityEngine;

namespace SyleRex.TG.Config.Models.Experiments
{
    [System.Serializable]
    public class Experiment : IConfigItem
    {
        public int ApplicationId;
        public int CreatorId;
        public ExperimentData Data;
        public ExperimentEnv Env;
        public string FingerprintId;
        public string Name;
        public ExperimentSettings Settings;
        /// <summary>
        /// Set by OnRemovedFromServer or by loaded participation data. While true, Participation
        /// reads PAST_DUE and CheckPastDue returns true, whatever the stored participation field
        /// holds.
        /// </summary>
        private bool deletedFromServer;
        /// <summary>
        /// Backing field for Participation. CurrentVariant and GetParticipationData read it
        /// directly, so they see the stored state rather than the PAST_DUE override from
        /// deletedFromServer.
        /// </summary>
        [JsonIgnore]
        private ParticipationEnum participation;

        public Experiment()
        {
            // Starting as NOT_DEFINED makes the first CheckAvailable run every availability check.
            Participation = ParticipationEnum.NOT_DEFINED;
        }

        #region Interface realization

        public int Id { get; set; }
        public DateTime? Updated { get; set; }

        /// <summary>
        /// If return true item will be deleted after this method invocation
        /// </summary>
        public bool OnRemovedFromServer()
        {
            ProtocolPolicy.Log("BaseConfigItemsLoadingController:: Item with id " + Id + " was deleted from server. Mark it us deleted");
            // The flag is saved by GetParticipationData and read back by LoadParticipation, so a
            // restored item still reports PAST_DUE.
            deletedFromServer = true;
            return true;
        }
        #endregion

        /// <summary>
        /// A participating user keeps the test past Settings.EndDate, and only a server deletion
        /// ends it early. Any other state turns into PAST_DUE once local DateTime.Now passes
        /// EndDate. For example, NOT_PARTICIPATE with an end date of yesterday becomes PAST_DUE and
        /// the method returns true.
        /// </summary>
        public bool CheckPastDue()
        {
            if (deletedFromServer)
                return true;
            if (Participation == ParticipationEnum.PARTICIPATE)
                return false;
            if (DateTime.Now > Settings.EndDate)
            {
                Participation = ParticipationEnum.PAST_DUE;
                ProtocolPolicy.Log("Experiment:: Test " + Name + " is past due!");
                return true;
            }
            return false;
        }

        /// <summary>
        /// The checks run only while the state is NOT_AVAILABLE or NOT_DEFINED, so an item that
        /// failed is checked again on each update, while a PARTICIPATE or NOT_PARTICIPATE item
        /// passes straight through with true. They run in this order: start date, config variables,
        /// minimum version, exclusions. The first one that fails sets NOT_AVAILABLE and returns
        /// false.
        /// </summary>
        private bool CheckAvailable(List<IConfigItem> ather)
        {
            // The return value is ignored because the state read next, through the Participation
            // getter, reflects both the end date and the deletion flag.
            CheckPastDue();

            if (Participation == ParticipationEnum.PAST_DUE)
            {
                ProtocolPolicy.LogError("Experiment:: Trying to update past due test " + Name + "!");
                return false;
            }

            if (Participation == ParticipationEnum.NOT_AVAILABLE || Participation == ParticipationEnum.NOT_DEFINED)
            {
                //Check for weak implementation  date
                if (DateTime.Now < Settings.StartDate)
                {
                    Participation = ParticipationEnum.NOT_AVAILABLE;
                    ProtocolPolicy.Log("Experiment:: Test " + Name + " not available yet... The start date has not yet come.");
                    return false;
                }
                //End

                //"Config" validation check
                foreach (ExperimentVariant variant in Data.Variants)
                    foreach (ExperimentStructure treatment in variant.Treatments)
                    {
                        // Every treatment path in every variant must resolve to a value of its
                        // declared type in the current config; one missing path blocks the whole
                        // test.
                        if (!CheckVariableExistsInConfig(treatment))
                        {
                            Participation = ParticipationEnum.NOT_AVAILABLE;
                            ProtocolPolicy.Log("Experiment:: Test " + Name + " not available yet... " +
                            "Variable \"" + treatment.Path +
                            "\" with type \"" + treatment.Type + "\" is not avaliable in config");
                            return false;
                        }
                    }
                //End

                //Version check
                Version gameVersion = new Version(TGApi.ApplicationVersion);
                // If MinVersion fails to parse, this default stays in place, so the test gets no
                // version limit and only a warning is logged. TGApi.ApplicationVersion is parsed
                // outside the try, so an unparsable app version throws out of this method.
                Version testVersion = new Version("0.0.0");

                try
                {
                    testVersion = new Version(Settings.MinVersion);
                }
                catch (System.Exception e)
                {
                    ProtocolPolicy.LogWarning("Experiment " + Name + " has invalid version " + Settings.MinVersion + ". " + e.Message);
                }

                // For example, MinVersion "1.5.0" against app version "1.4.9" compares greater, so
                // the test becomes NOT_AVAILABLE.
                if (testVersion > gameVersion)
                {
                    Participation = ParticipationEnum.NOT_AVAILABLE;
                    ProtocolPolicy.Log("Experiment:: Test " + Name + " not available yet... Current game version is less then needed.");
                    return false;
                }
                //End

                //ExclusionTests
                if (!CheckExclusions(ather))
                {
                    Participation = ParticipationEnum.NOT_AVAILABLE;
                    return false;
                }
                //End
            }
            return true;
        }

        /// <summary>
        /// The exclusion works both ways: this test is blocked if its own Exclusion list holds the
        /// Id of a participating item, or if a participating item's Exclusion list holds this Id.
        /// For example, with this Id 7 and Exclusion [3], a participating item 3 makes the result
        /// false. The second check reads the other item's list through a cast to Experiment.
        /// </summary>
        private bool CheckExclusions(List<IConfigItem> ather)
        {
            foreach (IConfigItem testsAnotherItem in ather)
            {
                if (Settings.Exclusion != null && testsAnotherItem.Participation == ParticipationEnum.PARTICIPATE && Settings.Exclusion.Contains(testsAnotherItem.Id))
                {
                    ProtocolPolicy.Log("Experiment:: Test " + Name + " not available, because exclusion test is active.");
                    return false;
                }

                List<int> exclusionTestIds = (testsAnotherItem as Experiment).Settings.Exclusion;
                if (exclusionTestIds != null && testsAnotherItem.Participation == ParticipationEnum.PARTICIPATE && exclusionTestIds.Contains(this.Id))
                {
                    ProtocolPolicy.Log("Experiment:: Test " + Name + " not available, because exclusion test is active.");
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Returns whether the treatment's path holds a value of the declared type. With no
        /// ConfigController instance, the Windows and macOS editors accept every variable, while
        /// other platforms throw a NullReferenceException that nothing in this class catches.
        /// </summary>
        private bool CheckVariableExistsInConfig(ExperimentStructure treatment)
        {
            if (ConfigController.Instance == null)
            {
                if (Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.OSXEditor)
                    return true;
                else
                    throw new NullReferenceException();
            }

            // The path is normalised by StringUtils.GetValidJsonDataPath before the typed lookup.
            var correctPath = StringUtils.GetValidJsonDataPath(treatment.Path);
            switch (treatment.Type)
            {
                case TGConfigDataType.Number:
                    double doubleValue;
                    return TGConfig.TryGetDouble(correctPath, out doubleValue);
     
                case TGConfigDataType.Text:
                    string stringValue;
                    return TGConfig.TryGetString(correctPath, out stringValue);
                
                case TGConfigDataType.Boolean:
                    bool boolValue;
                    return TGConfig.TryGetBool(correctPath, out boolValue);
                
                case TGConfigDataType.Binary:
                    byte[] binaryValue;
                    return TGConfig.TryGetBinary(correctPath, out binaryValue);

                // Any type not listed counts as missing, which makes the whole test NOT_AVAILABLE.
                default:
                    return false;
            }
        }

        /// <summary>
        /// Only items still undecided after CheckAvailable, meaning NOT_AVAILABLE or NOT_DEFINED,
        /// reach the custom check and the rolls. If the custom check throws, the exception is
        /// logged and the flow continues to the exposure roll as if the check had passed.
        /// </summary>
        public void UpdateParticipation(List<IConfigItem> other)
        {
            if (!this.CheckAvailable(other))
                return;

            if (Participation == ParticipationEnum.PARTICIPATE || Participation == ParticipationEnum.NOT_PARTICIPATE)
            {
                return;
            }

            if (TGConfig.ExperimentsAvailabilityCustomChecking != null)
                try
                {
                    if (TGConfig.ExperimentsAvailabilityCustomChecking(this))
                    {
                        ProtocolPolicy.Log("Experiment:: Participate in test " + Name + " is possible (TGConfig.ExperimentsParticipationAdditionalChecking result).");
                    }
                    else
                    {
                        Participation = ParticipationEnum.NOT_AVAILABLE;
                        ProtocolPolicy.Log("Experiment:: Participate in test " + Name + " is not possible (TGConfig.ExperimentsParticipationAdditionalChecking result).");
                        return;
                    }
                }
                catch (Exception e)
                {
                    ProtocolPolicy.LogError("Experiment:: ExperimentsAvailabilityCustomChecking has an error! " + e);
                }

            // Exposure is compared on the same scale that TGApi.RandomPercent returns; a roll
            // strictly below it means the user takes part.
            if (TGApi.RandomPercent() < Settings.Exposure)
            {
				Participation = ParticipationEnum.PARTICIPATE;

                // A second, independent roll walks the cumulative distributions. With
                // Distributions 50, 30 and 20 and a roll of 65, the first variant fails (65 > 50),
                // leaving 15, which is within 30, so the second variant is chosen. If no variant
                // matches, Variant keeps its previous value.
                float checkValue = TGApi.RandomPercent();
                for (int i = 0; i < Data.Variants.Count; i++)
                {
                    if (checkValue <= Data.Variants[i].Distribution)
                    {
                        // Variant stores the variant's Id, not its position in the list.
                        Variant = Data.Variants[i].Id;
                        break;
                    }
                    else
                        checkValue -= Data.Variants[i].Distribution;
                }

                ProtocolPolicy.Log("Experiment:: Participate in test " + Name + ". ParticipateData - " + Participation + ".");
            }
            else
            {
                Participation = ParticipationEnum.NOT_PARTICIPATE;
                ProtocolPolicy.Log("Experiment:: Not participate in test " + Name + ".");
            }
        }

        [JsonIgnore]
        public ParticipationEnum Participation
        {
            get
            {
                if (deletedFromServer)
                    return ParticipationEnum.PAST_DUE;
                return participation;
            }
            private set
            {
                participation = value;
            }
        }

        [JsonIgnore]
        public int Variant { get; private set; }

        /// <summary>
        /// This checks the raw participation field, so an item that was participating and then
        /// deleted still returns its variant even though Participation reports PAST_DUE. In every
        /// other state it throws.
        /// </summary>
        [JsonIgnore]
        public ExperimentVariant CurrentVariant
        {
            get
            {
                if (participation == ParticipationEnum.PARTICIPATE)
                    return GetVariant(Variant);
				else 
					throw new Exception("User don't participate in this test.");
            }
        }

        /// <summary>
        /// Looks up a variant by its Id rather than by index and returns the first match when Ids
        /// repeat. It throws when Variants is null, when the id is negative or when nothing
        /// matches.
        /// </summary>
        public ExperimentVariant GetVariant(int id)
        {
            if (Data.Variants == null)
                throw new NullReferenceException("Variants not setted in test " + Name +".");
            if(id < 0)
                throw new ArgumentException("Variant index " + id + " less than zero.");

            List<ExperimentVariant> varList = Data.Variants.FindAll(x => x.Id == id);
            if (varList.Count == 0)
                throw new ArgumentException("Variant " + id + " not existed in test " + Name + ".");
            return varList[0];
        }

        #region Files

        [JsonIgnore]
        public Dictionary<string, string> Files { get; set; }

        #endregion

        #region Participation Data

        /// <summary>
        /// For PARTICIPATE, Data may be a plain integer, read as an index into Data.Variants and
        /// turned into that variant's Id, so "1" with Ids [10, 11] gives 11. It may also be a JSON
        /// object whose Variant key is already an Id, as written by GetParticipationData. The Id is
        /// checked with GetVariant before any state changes. A failure at any step logs and returns
        /// with the state unchanged and skips the DeletedFromServer check below.
        /// </summary>
        public void LoadParticipation(ParticipateData data)
        {
            if (data.Participation == ParticipationEnum.PARTICIPATE)
            {
                int variantId = 0;

                if (int.TryParse(data.Data, out variantId))
                {
                    if (Data.Variants.Count <= variantId)
                    {
                        ProtocolPolicy.LogError("Experiment:: Variant is greater then variants count.");
                        return;
                    }
                    else
                        variantId = Data.Variants[variantId].Id;
                }
                else
                {
                    JObject variantObject;

                    try
                    {
                        variantObject = JObject.Parse(data.Data);
                    }
                    catch (Exception e)
                    {
                        ProtocolPolicy.LogError("Experiment:: Can't parse participation data for item. Id: " + Id + " Name: " + Name + ". DataManager: " + data.Data);
                        return;
                    }

                    JToken checker = variantObject["Variant"];
                    if (checker != null)
                    {
                        variantId = checker.Value<int>();
                    }
                    else
                    {
                        ProtocolPolicy.LogError("Experiment:: Participation data doesn't contain variant.");
                        return;
                    }
                }

                try
                {
                    GetVariant(variantId);
                }
                catch (Exception e)
                {
                    ProtocolPolicy.LogError("Experiment:: Can't get variant on Experiment in LoadParticipation(ParticipateData data).");
                    return;
                }
                Participation = data.Participation;
                this.Variant = variantId;
            }


            // Only PARTICIPATE and NOT_PARTICIPATE are restored; any other saved state leaves the
            // item NOT_DEFINED, so it is checked again on the next update.
            if (data.Participation == ParticipationEnum.NOT_PARTICIPATE)
            {
                Participation = ParticipationEnum.NOT_PARTICIPATE;
            }

            JObject deletedFromServerParticipationChecker;

            // The deletion flag is read on its own, whatever the saved state. Plain-integer or
            // non-JSON data fails to parse here and the method returns without a log.
            try
            {
                deletedFromServerParticipationChecker = JObject.Parse(data.Data);
            }
            catch (Exception e)
            {
                return;
            }

            JToken deletedFromServerChecker = deletedFromServerParticipationChecker["DeletedFromServer"];
            if (deletedFromServerChecker != null && deletedFromServerChecker.Value<bool>())
            {
                ProtocolPolicy.Log("Experiment:: Experiment " + Id + " Name: " + Name + " was deleted from server");
                deletedFromServer = true;
            }

        }


        /// <summary>
        /// Writes the raw participation field, so a deletion is saved through the DeletedFromServer
        /// key rather than as PAST_DUE. For example: Variant 11, DeletedFromServer false.
        /// </summary>
        public ParticipateData GetParticipationData()
        {
            JObject pdata = new JObject();
            pdata.Add("Variant", JToken.FromObject(Variant));
            pdata.Add("DeletedFromServer", deletedFromServer);
            return new ParticipateData(participation, pdata.ToString());
        }
        #endregion
    }
}
