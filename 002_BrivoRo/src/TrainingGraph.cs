/*
 * Draws a stacked reward graph for one agent's training session into a shader texture. Update
 * watches AgentId and SessionId; when either changes, it reloads checkpoints from the database and
 * rebuilds the texture. Database inserts for the same agent and session are appended live. Each
 * texture column is one checkpoint, padded on the left up to MinIncrements columns. Each row but
 * the last holds one reward's segment as red/green bounds within MinY..MaxY, and the last row
 * holds the net total. UpdateGuideline runs every frame and picks the checkpoint under the
 * pointer, or the newest one while training.
 */
using System;
using System.Collections.Generic;
using BrivoRo.Animo.Data;
using BrivoRo.Animo.Data.Database;
using BrivoRo.Animo.Rewards;
using BrivoRo.Animo.Unity.UI;
using UnityEngine;
using UnityEngine.InputSystem;

public class TrainingGraph : AnimoUIElement {
  public enum TrainingGraphSmoothingMode {
    Disabled,
    Threshold,
    Always
  }

  #region Serialized

  [Header("References")]
  public UnityEngine.UI.Image GraphImage;

  [Header("State")]
  public int? AgentId;
  public string SessionId;

  /// <summary>
  /// Used only in Threshold mode. Smoothing applies once the padded row length, not the checkpoint
  /// count, reaches this value.
  /// </summary>
  public int SmoothingThreshold = 100;
  public TrainingGraphSmoothingMode SmoothingMode;

  [Range(0, 100)]
  public int MinIncrements = 10;

  public bool StartAtZero = true;

  [ReadOnly]
  public Texture2D GraphData;

  [EditModeOnly]
  [Range(0, 1)]
  public float ZeroLinePosition = 0.5f;
  [EditModeOnly] public float MinY = 0.0f;
  [EditModeOnly] public float MaxY = 10.0f;

  public Animator Animator;

  [AnimatorParameter]
  public int Anim_IsFirstCheckpoint;

  #endregion

  #region Fields

  private int? _lastAgentId;
  private string _lastSessionId;
  private float _initialZeroLinePosition;
  private float _initialMinY;
  private float _initialMaxY;
  private List<CheckpointData> _checkpoints = new List<CheckpointData>();
  private Filtering.SavitzkyGolayFilter _smoothingFilter;
  /// <summary>
  /// Five points on each side with a first-order fit; InitializeGraph builds the filter from these
  /// values.
  /// </summary>
  private int _smoothingFilterSidePoints = 5;
  private int _smoothingFilterPolynomialOrder = 1;
  private Vector2 _pointerRectPosition = default;
  /// <summary>
  /// A synthetic timestamp-0 checkpoint rebuilt by UpdateCheckpoints. The hover lookup falls back
  /// to it for the padding columns and the first column.
  /// </summary>
  private CheckpointData _zeroCheckpoint;

  private readonly int _shader_graphData = Shader.PropertyToID("_GraphData");
  private readonly int _shader_dataStartPosition = Shader.PropertyToID("_DataStartPosition");
  private readonly int _shader_rewardCount = Shader.PropertyToID("_RewardCount");
  private readonly int _shader_rewardMinColor = Shader.PropertyToID("_RewardMinColor");
  private readonly int _shader_rewardMaxColor = Shader.PropertyToID("_RewardMaxColor");
  private readonly int _shader_zeroPosition = Shader.PropertyToID("_ZeroPosition");
  private readonly int _shader_guidelinePosition = Shader.PropertyToID("_GuidelinePosition");

  #endregion

  #region Properties

  /// <summary>
  /// With MinIncrements 10, 4 checkpoints give 10 columns, 6 of them padding (PaddingPrefix), while
  /// 15 checkpoints give 15 columns and no padding.
  /// </summary>
  public int IncrementCount => Mathf.Max(MinIncrements, _checkpoints.Count);

  public int PaddingPrefix => Mathf.Max(0, MinIncrements - _checkpoints.Count);

  public int ZeroCheckpointOffset => StartAtZero ? 1 : 0;

  public CheckpointData TargetCheckpoint { get; private set; }

  /// <summary>
  /// The fraction of the width where data begins; for 6 padding columns out of 10 it is 6 / 9 ≈
  /// 0.667. An IncrementCount of 1 makes the divisor zero.
  /// </summary>
  public float DataStartPosition => PaddingPrefix / (float)(IncrementCount - 1);

  /// <summary>
  /// Every shader parameter is set through this. InitializeGraph first gives GraphImage its own
  /// material copy, so other images using the same asset keep their values.
  /// </summary>
  private Material material => GraphImage.materialForRendering;

  #endregion

  #region Unity Methods

  protected override void Awake() {
    base.Awake();

    // The inspector values are saved so ClearGraph can restore them.
    _initialZeroLinePosition = ZeroLinePosition;
    _initialMinY = MinY;
    _initialMaxY = MaxY;

    // Paired with the unsubscribe in OnDestroy, so the database event stops calling a destroyed
    // graph.
    AnimoSystem.Database.Checkpoints.TableModified += OnCheckpointsUpdated;
  }

  private void OnDestroy() {
    AnimoSystem.Database.Checkpoints.TableModified -= OnCheckpointsUpdated;
  }

  private void Update() {
    // Detect when the graph is destroyed due to play mode changes and re-initialize
    if (material.GetTexture(_shader_graphData) == null) {
      InitializeGraph();
      UpdateGraph();
    }

    UpdateGuideline();

    // Comparing with the last seen values makes the reload run once per change rather than every
    // frame.
    if (SessionId != _lastSessionId || AgentId != _lastAgentId) {
      _lastSessionId = SessionId;
      _lastAgentId = AgentId;

      UpdateCheckpoints();
      UpdateGraph();
    }

    // True while the list holds at most one entry, which with StartAtZero means only the synthetic
    // zero checkpoint.
    Animator.TrySetBool(Anim_IsFirstCheckpoint, _checkpoints.Count <= 1);
  }

  private void InitializeGraph() {
    if(GraphImage == null)
      throw new Exception("GraphImage is required.");
    
    // Instantiate a copy for this graph
    GraphImage.material = UnityEngine.Object.Instantiate(GraphImage.material);

    _smoothingFilter = new Filtering.SavitzkyGolayFilter(_smoothingFilterSidePoints, _smoothingFilterPolynomialOrder);

    // Reward colour pairs are written one-based (k = i + 1) as offsets from the base property ids.
    var tuples = PrefabLibrary.Instance.RewardUIOptions.RewardColorPairs;
    for (var i = 0; i < tuples.Count; i++) {
      var tuple = tuples[i];
      var k = i + 1;
      material.SetColor(_shader_rewardMaxColor + k, tuple.MainColor);
      material.SetColor(_shader_rewardMinColor + k, tuple.SecondaryColor);
    }

    material.SetFloat(_shader_zeroPosition, ZeroLinePosition);
  }

  #endregion

  #region API

  public void ClearGraph() {
    if (GraphImage == null) 
      throw new Exception("GraphImage is required.");
    
    ZeroLinePosition = _initialZeroLinePosition;
    MinY = _initialMinY;
    MaxY = _initialMaxY;

    // An empty texture, so the shader draws no data; the previous one is released.
    Destroy(GraphData);
    GraphData = new Texture2D(0, 0);
    material.SetTexture(_shader_graphData, GraphData);
    // Together with the empty texture, these reset every data input that UpdateGraph sets.
    material.SetFloat(_shader_dataStartPosition, 1);
    material.SetFloat(_shader_rewardCount, 0);
    material.SetFloat(_shader_zeroPosition, ZeroLinePosition);

    UpdateGuideline();
  }

  #endregion

  #region Helper Methods

  private void UpdateCheckpoints() {
    _checkpoints.Clear();
    // Without both ids, the list stays empty and UpdateGraph then clears the graph.
    if (AgentId == null || SessionId == null)
      return;

    // Manually create a zero checkpoint here instead of querying the database.
    // This is to be compatible with older save file data. Newer save files
    // already have checkpoints at timestamp 0 and it would result in redundant
    // checkpoints that throws off the UI calculations for rewards. 
    _zeroCheckpoint = new CheckpointData(AgentId.Value, 0, SessionId);
    _zeroCheckpoint.RewardFunctions = new List<RewardFunction>();

    if (StartAtZero)
      _checkpoints.Add(_zeroCheckpoint);

    var checkpoints = AnimoSystem.Database.Checkpoints;
    checkpoints.GetAgentCheckpointsForSession(AgentId.Value, SessionId, _checkpoints);
    
    // The zero checkpoint takes the first real checkpoint's reward list, so its reward count
    // matches the other columns.
    if (StartAtZero && _checkpoints.Count > 1) {
      _zeroCheckpoint.RewardFunctions = _checkpoints[1].RewardFunctions;
    }
  }

  private void UpdateGraph() {
    if (_checkpoints.Count == 0) {
      ClearGraph();
      return;
    }

    MinY = _initialMinY;
    MaxY = _initialMinY;

    foreach (var checkpoint in _checkpoints) {
      MinY = Mathf.Min(MinY, checkpoint.GetMeanReward(CheckpointData.MeanTypes.Negative));
      MaxY = Mathf.Max(MaxY, checkpoint.GetMeanReward(CheckpointData.MeanTypes.Positive));
    }
    // For MinY -2 and MaxY 6, the zero line sits at 0.25 of the height. If MinY equals MaxY,
    // InverseLerp returns 0.
    ZeroLinePosition = Mathf.InverseLerp(MinY, MaxY, 0);
    material.SetFloat(_shader_zeroPosition, ZeroLinePosition);
    material.SetFloat(_shader_dataStartPosition, DataStartPosition);

    // The reward row count comes from the first real checkpoint, which is index 1 with
    // StartAtZero. When only the zero checkpoint exists, the count is 0.
    var rewardCount = _checkpoints.Count > ZeroCheckpointOffset ? _checkpoints[ZeroCheckpointOffset].RewardFunctions.Count : 0;
    var xCount = IncrementCount;
    var yCount = rewardCount + 1;
    Destroy(GraphData);
    // The old texture is destroyed first, so a rebuild does not leave one behind. Passing linear
    // as true keeps the stored fractions free of colour-space conversion.
    GraphData = new Texture2D(xCount, yCount, TextureFormat.RGBA32, 0, true);
    var rowMeanRewards = new float[xCount];
    var positiveStack = new float[xCount];
    var negativeStack = new float[xCount];

    // Rows are filled in reward order, so each reward's segment stacks on the positive or negative
    // total built by the rows before it.
    for (var y = 0; y < rewardCount; ++y) {
      bool isPositiveMean = true;
      for (var x = 0; x < _checkpoints.Count; ++x) {
        var checkpoint = _checkpoints[x];
        var meanReward = 0.0f;
        if (y < checkpoint.RewardFunctions.Count) {
          // Each checkpoint that has this reward overwrites the sign, so the last such checkpoint
          // decides which stack the whole row joins. A null function compares as false, which
          // counts as negative.
          isPositiveMean = checkpoint.RewardFunctions[y]?.Scale > 0;
          meanReward = checkpoint.MeanRewardByIndex(y);
        }

        var xIndex = PaddingPrefix + x;
        // Four checkpoints in ten columns fill indices 6 to 9.
        rowMeanRewards[xIndex] = meanReward;
      }

      // Threshold falls through to Always once the row is long enough; Disabled leaves the row
      // unsmoothed.
      switch (SmoothingMode) {
        case TrainingGraphSmoothingMode.Threshold:
          if(rowMeanRewards.Length < SmoothingThreshold)
            break;
          goto case TrainingGraphSmoothingMode.Always;
        case TrainingGraphSmoothingMode.Always:
          rowMeanRewards = _smoothingFilter.Process(rowMeanRewards);
          break;
      }

      for (var x = 0; x < _checkpoints.Count; ++x) {
        var xIndex = PaddingPrefix + x;
        var meanReward = rowMeanRewards[xIndex];

        float r, g;
        // A positive segment spans from the running total up to the total plus its mean. With MinY
        // -2, MaxY 6, a total of 1 and a mean of 2, r = 0.375 and g = 0.625. InverseLerp clamps
        // both values to 0..1.
        if (isPositiveMean) {
          var accumulatedMean = positiveStack[xIndex];
          r = Mathf.InverseLerp(MinY, MaxY, accumulatedMean);
          g = Mathf.InverseLerp(MinY, MaxY, accumulatedMean + meanReward);
          positiveStack[xIndex] += meanReward;
        } else {
          // A negative mean lowers the total, so r takes the new lower edge and g keeps the old
          // total.
          var accumulatedMean = negativeStack[xIndex];
          r = Mathf.InverseLerp(MinY, MaxY, accumulatedMean + meanReward);
          g = Mathf.InverseLerp(MinY, MaxY, accumulatedMean);
          negativeStack[xIndex] += meanReward;
        }
        GraphData.SetPixel(xIndex, y, new Color(r, g, 0, 0));
      }
    }

    for (var x = 0; x < _checkpoints.Count; ++x) {
      var xIndex = PaddingPrefix + x;
      // The last row stores the net of both stacks for each column as a single red value.
      var accumulatedMean = positiveStack[xIndex] + negativeStack[xIndex];
      var r = Mathf.InverseLerp(MinY, MaxY, accumulatedMean);
      GraphData.SetPixel(xIndex, rewardCount, new Color(r, 0, 0, 0));
    }

    GraphData.Apply();
    material.SetFloat(_shader_rewardCount, rewardCount);
    material.SetTexture(_shader_graphData, GraphData);

    UpdateGuideline();
  }

  private void UpdateGuideline() {
    var targetPosition = -1f;
    var isAgentTraining = TrainingSessionManager.Instance.IsAgentTraining(AgentId);
    // Without hover, the target is the newest checkpoint while the agent is training.
    TargetCheckpoint = _checkpoints.Count >= 1 && isAgentTraining ? _checkpoints[^1] : default;

    if (IsHovered) {
      var screenPosition = Pointer.current.position.ReadValue();
      RectTransformUtility.ScreenPointToLocalPointInRectangle(GraphImage.rectTransform, screenPosition, null,
          out _pointerRectPosition);
      var rect = GraphImage.rectTransform.rect;
      // The pointer x is mapped to 0..1 across the image rect, then snapped to the nearest column.
      // With 10 columns there are 9 steps, so 0.52 becomes 5/9 ≈ 0.556.
      targetPosition = Mathf.InverseLerp(rect.x, rect.xMax, _pointerRectPosition.x);

      var valueCount = IncrementCount - 1;
      targetPosition = Mathf.Round(targetPosition * valueCount) / valueCount;

      var targetPositionIndex = Mathf.RoundToInt(targetPosition * valueCount);
      // Columns past the padding map to _checkpoints[index - PaddingPrefix]. The padding columns
      // and the first data column select the zero checkpoint.
      if (targetPositionIndex > PaddingPrefix) {
        var checkpointId = targetPositionIndex - PaddingPrefix;
        TargetCheckpoint = _checkpoints[checkpointId];
      } else {
        TargetCheckpoint = _zeroCheckpoint;
      }
    }

    // Sends -1 when the pointer is not over the graph, otherwise the snapped column position.
    material.SetFloat(_shader_guidelinePosition, targetPosition);
  }

  private void OnCheckpointsUpdated(CheckpointData checkpoint, ModificationType modificationType) {
    // Events for other sessions or agents are ignored. Only inserts redraw; updates and deletes
    // leave the cached list as it is until the ids change again.
    if (checkpoint.TrainingSessionId != SessionId)
      return;

    if (checkpoint.AgentId != AgentId)
      return;

    if (modificationType == ModificationType.Insert) {
      // Appended at the end, so the new checkpoint becomes the rightmost column.
      _checkpoints.Add(checkpoint);
      UpdateGraph();
    }
  }

  #endregion
}
