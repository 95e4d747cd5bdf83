/*
 * Turns game events into analytics reports. Each static method opens a report under a fixed event
 * name with AnalyticsManager.StartReport, attaches zero to five typed parameters keyed by the
 * parameter id enums, and calls Send. The `using var` declaration disposes the report when the
 * method returns, which is after Send. The methods share no state, so they can be called in any
 * order; in this document, IdleAnalytics calls the focus and mouse-movement ones.
 */
using System;
using BrivoRo.Animo.Data;

 public static class Analytics {
   /// <summary>
   /// Called from IdleAnalytics.OnApplicationFocus with Unity's focus flag. The report is
   /// identified by the string "applicationFocus", not by the method name, so renaming the method
   /// leaves the reported event unchanged.
   /// </summary>
   public static void ApplicationFocusChanged(bool enabled) {
     using var report = AnalyticsManager.StartReport("applicationFocus");
     report.AddParameter(AnalyticBoolParameterIds.Enabled, enabled);
     report.Send();
   }
   
   /// <summary>
   /// Parameterless events like this one send only the event name.
   /// </summary>
   public static void BackToCloudButtonPressed() {
     using var report = AnalyticsManager.StartReport("backToCloudButtonPressed");
     report.Send();
   }

   /// <summary>
   /// The name is sent exactly as given, with no trimming or checks here.
   /// </summary>
   public static void BeginPressed(string discordName) {
     using var report = AnalyticsManager.StartReport("beginPressed");
     report.AddParameter(AnalyticStringParameterIds.DiscordName, discordName);
     report.Send();
   }

   public static void BlockAdded() {
     using var report = AnalyticsManager.StartReport("blockAdded");
     report.Send();
   }

   public static void BlockLowered() {
     using var report = AnalyticsManager.StartReport("blockLowered");
     report.Send();
   }

   /// <summary>
   /// The index goes out under the CharacterIndex id, which CharacterLonely, FellInWater,
   /// CheckpointClicked and CheckpointAdded also use.
   /// </summary>
   public static void CharacterAdded(int characterIndex) {
     using var report = AnalyticsManager.StartReport("characterAdded");
     report.AddParameter(AnalyticIntParameterIds.CharacterIndex, characterIndex);
     report.Send();
   }

   public static void CharacterLonely(int characterIndex) {
     using var report = AnalyticsManager.StartReport("characterLonely");
     report.AddParameter(AnalyticIntParameterIds.CharacterIndex, characterIndex);
     report.Send();
   }

   public static void CharacterPet() {
     using var report = AnalyticsManager.StartReport("characterPet");
     report.Send();
   }

   /// <summary>
   /// Everything is read from the checkpoint, so data must not be null. The checkpoint's AgentId is
   /// sent under the CharacterIndex id.
   /// </summary>
   public static void CheckpointAdded(CheckpointData data) {
     using var report = AnalyticsManager.StartReport("checkpointAdded");
     report.AddParameter(AnalyticIntParameterIds.CharacterIndex, data.AgentId);
     // The timestamp goes out as text from ToString under a string id, the same id
     // CheckpointClicked uses.
     report.AddParameter(AnalyticStringParameterIds.CheckpointTimestamp, data.Timestamp.ToString());
     // The positive and negative means each come from a separate GetMeanReward call with its
     // MeanTypes value. The overall mean comes from the MeanReward property.
     report.AddParameter(AnalyticFloatParameterIds.MeanPositiveReward, data.GetMeanReward(CheckpointData.MeanTypes.Positive));
     report.AddParameter(AnalyticFloatParameterIds.MeanNegativeReward, data.GetMeanReward(CheckpointData.MeanTypes.Negative));
     report.AddParameter(AnalyticFloatParameterIds.MeanReward, data.MeanReward);
     report.Send();
   }

   /// <summary>
   /// The event name is "checkpointDetailClicked". The long timestamp becomes its decimal text, so
   /// 1234L is sent as "1234", matching the string form CheckpointAdded sends.
   /// </summary>
   public static void CheckpointClicked(int characterIndex, long checkpointTimestamp) {
     using var report = AnalyticsManager.StartReport("checkpointDetailClicked");
     report.AddParameter(AnalyticIntParameterIds.CharacterIndex, characterIndex);
     report.AddParameter(AnalyticStringParameterIds.CheckpointTimestamp, checkpointTimestamp.ToString());
     report.Send();
   }
   
   public static void ClearProgressPressed() {
     using var report = AnalyticsManager.StartReport("clearProgressPressed");
     report.Send();
   }
     
   public static void CloudButtonPressed() {
     using var report = AnalyticsManager.StartReport("cloudButtonPressed");
     report.Send();
   }

   /// <summary>
   /// TrainingStarted and TrainingEnded send the cloud number under the same CloudNumber id.
   /// </summary>
   public static void CloudOpened(int cloudNumber) {
     using var report = AnalyticsManager.StartReport("cloudOpened");
     report.AddParameter(AnalyticIntParameterIds.CloudNumber, cloudNumber);
     report.Send();
   }

   public static void DataCleared() {
     using var report = AnalyticsManager.StartReport("dataCleared");
     report.Send();
   }
   
   public static void DioramaClicked(string levelId) {
     using var report = AnalyticsManager.StartReport("dioramaClicked");
     report.AddParameter(AnalyticStringParameterIds.LevelId, levelId);
     report.Send();
   }

   /// <summary>
   /// The event name is "erasedItem". The type travels as the enum's underlying int, so the report
   /// holds a number, not the member name. ObjectDragStarted, ObjectSelected, PlacedObject and
   /// RotatedObject send it the same way.
   /// </summary>
   public static void ErasedObject(Constants.TypeIds typeId) {
     using var report = AnalyticsManager.StartReport("erasedItem");
     report.AddParameter(AnalyticIntParameterIds.TypeId, (int)typeId);
     report.Send();
   }

   public static void ExitCloudButtonPressed() {
     using var report = AnalyticsManager.StartReport("exitCloudButtonPressed");
     report.Send();
   }

   public static void FellInWater(int characterIndex) {
     using var report = AnalyticsManager.StartReport("fellInWater");
     report.AddParameter(AnalyticIntParameterIds.CharacterIndex, characterIndex);
     report.Send();
   }

   /// <summary>
   /// The duration is converted to seconds as a float, so a TimeSpan of 1 minute 30.5 seconds is
   /// sent as 90.5. InstallFail and TrainingEnded use the same conversion.
   /// </summary>
   public static void InstallDone(TimeSpan duration) {
     using var report = AnalyticsManager.StartReport("installDone");
     report.AddParameter(AnalyticFloatParameterIds.DurationSecs, (float)duration.TotalSeconds);
     report.Send();
   }

   public static void InstallFail(TimeSpan duration) {
     using var report = AnalyticsManager.StartReport("installFail");
     report.AddParameter(AnalyticFloatParameterIds.DurationSecs, (float)duration.TotalSeconds);
     report.Send();
   }

   public static void InstallStart() {
     using var report = AnalyticsManager.StartReport("installStart");
     report.Send();
   }

   /// <summary>
   /// The event name is "mouseMovement". IdleAnalytics passes true when the mouse moves again after
   /// being idle, and false when it goes idle.
   /// </summary>
   public static void MouseMovementChanged(bool enabled) {
     using var report = AnalyticsManager.StartReport("mouseMovement");
     report.AddParameter(AnalyticBoolParameterIds.Enabled, enabled);
     report.Send();
   }

   /// <summary>
   /// The int type id and the success flag, under the DidSucceed bool id, travel together in one
   /// report.
   /// </summary>
   public static void ObjectDragEnded(Constants.TypeIds typeId, bool didSucceed) {
     using var report = AnalyticsManager.StartReport("objectDragEnded");
     report.AddParameter(AnalyticIntParameterIds.TypeId, (int)typeId);
     report.AddParameter(AnalyticBoolParameterIds.DidSucceed, didSucceed);
     report.Send();
   }

   public static void ObjectDragStarted(Constants.TypeIds typeId) {
     using var report = AnalyticsManager.StartReport("objectDragStarted");
     report.AddParameter(AnalyticIntParameterIds.TypeId, (int)typeId);
     report.Send();
   }

   public static void ObjectSelected(Constants.TypeIds typeId) {
     using var report = AnalyticsManager.StartReport("objectSelected");
     report.AddParameter(AnalyticIntParameterIds.TypeId, (int)typeId);
     report.Send();
   }

   public static void OpenCreateRewardPanel() {
     using var report = AnalyticsManager.StartReport("openCreateRewardPanel");
     report.Send();
   }

   public static void OpenEditRewardPanel() {
     using var report = AnalyticsManager.StartReport("openEditRewardPanel");
     report.Send();
   }

   public static void PlacedObject(Constants.TypeIds typeId) {
     using var report = AnalyticsManager.StartReport("placedItem");
     report.AddParameter(AnalyticIntParameterIds.TypeId, (int)typeId);
     report.Send();
   }

   public static void QuestCompleted(string questId) {
     using var report = AnalyticsManager.StartReport("questCompeted");
     report.AddParameter(AnalyticStringParameterIds.QuestId, questId);
     report.Send();
   }

   public static void QuestProgressReset(string questId) {
     using var report = AnalyticsManager.StartReport("questProgressReset");
     report.AddParameter(AnalyticStringParameterIds.QuestId, questId);
     report.Send();
   }

   public static void QuestUnlocked(string questId) {
     using var report = AnalyticsManager.StartReport("questUnlocked");
     report.AddParameter(AnalyticStringParameterIds.QuestId, questId);
     report.Send();
   }

   public static void ReanimatedCharacter() {
     using var report = AnalyticsManager.StartReport("reanimatedCharacter");
     report.Send();
   }

   public static void RotatedObject(Constants.TypeIds typeId) {
     using var report = AnalyticsManager.StartReport("rotatedObject");
     report.AddParameter(AnalyticIntParameterIds.TypeId, (int)typeId);
     report.Send();
   }

   public static void SessionViewCheckpointDetailOpened() {
     using var report = AnalyticsManager.StartReport("sessionViewCheckpointDetailOpened");
     report.Send();
   }

   public static void SkipTutorialPressed() {
     using var report = AnalyticsManager.StartReport("skipTutorialPressed");
     report.Send();
   }

   public static void SoundToggle(bool enabled) {
     using var report = AnalyticsManager.StartReport("soundToggle");
     report.AddParameter(AnalyticBoolParameterIds.Enabled, enabled);
     report.Send();
   }

   /// <summary>
   /// The tool is sent as its enum member name from ToString, so renaming a member changes the
   /// reported text. A value with no named member is sent as digits.
   /// </summary>
   public static void ToolButtonClick(LevelEditorTools tool) {
     using var report = AnalyticsManager.StartReport("toolButtonClick");
     report.AddParameter(AnalyticStringParameterIds.ToolId, tool.ToString());
     report.Send();
   }

   /// <summary>
   /// The duration uses the same seconds conversion as InstallDone. The cloud number uses the same
   /// id as TrainingStarted, so the two reports carry matching values.
   /// </summary>
   public static void TrainingEnded(int cloudNumber, TimeSpan duration) {
     using var report = AnalyticsManager.StartReport("trainingEnded");
     report.AddParameter(AnalyticFloatParameterIds.DurationSecs, (float) duration.TotalSeconds);
     report.AddParameter(AnalyticIntParameterIds.CloudNumber, cloudNumber);
     report.Send();
   }

   /// <summary>
   /// Each training settings tab has its own event name rather than one event with a tab parameter.
   /// </summary>
   public static void TrainingSettingsAnimoListTabPressed() {
     using var report = AnalyticsManager.StartReport("trainingSettingsAnimoListTabPressed");
     report.Send();
   }

   public static void TrainingSettingsCheckpointDetailOpened() {
     using var report = AnalyticsManager.StartReport("trainingSettingsCheckpointDetailOpened");
     report.Send();
   }

   public static void TrainingSettingsHistoryTabPressed() {
     using var report = AnalyticsManager.StartReport("trainingSettingsHistoryTabPressed");
     report.Send();
   }

   public static void TrainingSettingsOpened() {
     using var report = AnalyticsManager.StartReport("trainingSettingsOpened");
     report.Send();
   }

   public static void TrainingSettingsRewardTabPressed() {
     using var report = AnalyticsManager.StartReport("trainingSettingsRewardTabPressed");
     report.Send();
   }

   public static void TrainingStarted(int cloudNumber) {
     using var report = AnalyticsManager.StartReport("trainingStarted");
     report.AddParameter(AnalyticIntParameterIds.CloudNumber, cloudNumber);
     report.Send();
   }
   
   public static void WorldMapButtonPressed() {
     using var report = AnalyticsManager.StartReport("worldMapButtonPressed");
     report.Send();
   }

   /// <summary>
   /// The zoom level is sent as given. The time spent at that zoom reuses the DurationSecs id and
   /// arrives already in seconds, with no TimeSpan conversion.
   /// </summary>
   public static void ZoomLinger(float zoomLevel, float timeInZoomSecs) {
     using var report = AnalyticsManager.StartReport("zoomLinger");
     report.AddParameter(AnalyticFloatParameterIds.ZoomLevel, zoomLevel);
     report.AddParameter(AnalyticFloatParameterIds.DurationSecs, timeInZoomSecs);
     report.Send();
   }
 }
