/*
 * Drives the board's visual feedback and its turn-based generator and switch mechanics.
 * Special-tile effects each spawn a particle through EffectManager, move it with a DOTween path or
 * move, play a sound and fire a trigger on the board pivot Animator. When a generator tile is
 * matched, GeneratorTileMatchProcess either sends a toast toward the goal UI or raises the tile's
 * counter. The GeneratorTileProcess coroutine later spends counters of three or more to convert or
 * wrap random tiles. SwitchTileProcess runs the silo and magic-hat spawns once every Switch is on,
 * resetting the switches first. MakeConveyorBeltPortalGameObject must run before
 * ActivateBeltPortalAnimator, which reads the portal container without a null check.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

using PelbeLor.Library;
using ElneFen.Logic;

public partial class GameManager : TMonoSingleton<GameManager>
{
    // getter & setter
    public GameState GameState                      { get { return m_gameState; } }
    public StageSpec CurrentStage                   { get { return m_currentStageSpec; } }
    public int CurrentStageRow                      { get { return m_currentStageSpec.Row; } }
    public int CurrentStageColumn                   { get { return m_currentStageSpec.Column; } }
    /// <summary>
    /// Width and height are fixed at 81 for every stage and are fed as the width and height
    /// arguments to every RowColumnToPosition call in this class.
    /// </summary>
    public int CurrentStageWidth                    { get { return 81; } }
    public int CurrentStageHeight                   { get { return 81; } }
    /// <summary>
    /// Reads the checker's field directly, so the value is live and reflects moves spent since the
    /// last call.
    /// </summary>
    public int RemainMoves                          { get { return m_clearConditionChecker.m_remainMoves; } }
    public bool Inputable                           { get { return m_inputable; } }
    public int CurrentScore                         { get { return m_currentScore; } }
    public int CurrentStarRate                      { get { return m_currentStarRate; } }
    public List<GameObject> PortalList              { get { return m_portalList; } }

    public TileSpawnChecker TileSpawnChecker        { get { return m_tileSpawnChecker; } }

    /// <summary>
    /// Builds one portal sprite per ConveyorBeltPortal underlay under a lazily created container
    /// parented to the board pivot. A second call creates nothing once the container has children,
    /// so portals are not duplicated. Only portals that have a portal neighbour are rotated and
    /// given a sprite. A portal whose previous underlay is a portal gets the sprite for false,
    /// otherwise one whose next underlay is a portal gets the sprite for true; the previous check
    /// wins if both hold.
    /// </summary>
    public void MakeConveyorBeltPortalGameObject() {
        if (m_conveyorBeltPortals == null) {
            m_conveyorBeltPortals = new GameObject("ConveyorBeltPortals");

            // The pivot Animator may not be cached yet, so it is looked up by tag here; the
            // container cannot be parented without it.
            if (m_tileBoardPivotAnimator == null) {
                m_tileBoardPivotAnimator = GameObject.FindGameObjectWithTag("TileBoardPivot").GetComponent<Animator>();
            }

            m_conveyorBeltPortals.transform.SetParent(m_tileBoardPivotAnimator.transform);
        }

        // 이미 만들어진 내역이 있을 경우
        if (m_conveyorBeltPortals.transform.childCount > 0) return;

        // Null entries in the underlay grid are cells with no underlay and are skipped.
        foreach (TileUnderlay underlay in m_tileBoard.m_tileUnderlays) {
            if (underlay == null) continue;

            if (underlay.m_kind == TileKind.ConveyorBeltPortal) {
                // The prefab is loaded and instantiated once per portal cell.
                GameObject portalGameObject = GameObject.Instantiate(Resources.Load<GameObject>("Prefabs/ConveyorBeltPortal"));
                // Passing false keeps the local transform, so the localPosition set next is
                // measured from the container.
                portalGameObject.transform.SetParent(m_conveyorBeltPortals.transform, false);
                portalGameObject.transform.localPosition = TileUtility.RowColumnToPosition(CurrentStageRow, CurrentStageColumn, CurrentStageWidth, CurrentStageHeight, underlay.m_row, underlay.m_column);

                // Only the last decimal digit of m_count picks the rotation. For example, m_count
                // 12 gives remainder 2, which is 0° when the previous underlay is a portal and
                // 180° when the next one is. Remainders 4 to 9 leave the prefab's own rotation but
                // still set the sprite.
                int remainder = (underlay.m_count % 10);
                if (underlay.m_prevUnderlay != null && underlay.m_prevUnderlay.m_kind == TileKind.ConveyorBeltPortal) {
                    if (remainder == 0) {
                        portalGameObject.transform.localRotation = Quaternion.Euler(0f, 0f, -90f);
                    }
                    else if (remainder == 1) {
                        portalGameObject.transform.localRotation = Quaternion.Euler(0f, 0f, 90f);
                    }
                    else if (remainder == 2) {
                        portalGameObject.transform.localRotation = Quaternion.Euler(0f, 0f, 0f);
                    }
                    else if (remainder == 3) {
                        portalGameObject.transform.localRotation = Quaternion.Euler(0f, 0f, 180f);
                    }
                    portalGameObject.GetComponent<SpriteRenderer>().sprite = TileSpriteManager.Instance.GetConveyorBeltPortalSprite(false);
                }
                else if (underlay.m_nextUnderlay != null && underlay.m_nextUnderlay.m_kind == TileKind.ConveyorBeltPortal) {
                    if (remainder == 0) {
                        portalGameObject.transform.localRotation = Quaternion.Euler(0f, 0f, 90f);
                    }
                    else if (remainder == 1) {
                        portalGameObject.transform.localRotation = Quaternion.Euler(0f, 0f, -90f);
                    }
                    else if (remainder == 2) {
                        portalGameObject.transform.localRotation = Quaternion.Euler(0f, 0f, 180f);
                    }
                    else if (remainder == 3) {
                        portalGameObject.transform.localRotation = Quaternion.Euler(0f, 0f, 0f);
                    }
                    portalGameObject.GetComponent<SpriteRenderer>().sprite = TileSpriteManager.Instance.GetConveyorBeltPortalSprite(true);
                }
            }
        }
    }

    /// <summary>
    /// Plays the belt sound once, then fires the Action trigger on every portal child. Each child
    /// needs an Animator component.
    /// </summary>
    private void ActivateBeltPortalAnimator() {
        SoundManager.Instance.PlayFX(SoundType.BlockBelt);

        foreach (Transform eachChild in m_conveyorBeltPortals.transform) {
            eachChild.GetComponent<Animator>().SetTrigger(AnimatorHash.Action);
        }
    }

    /// <summary>
    /// Reuses the BombExplosion effect at 2.25 scale; the super bomb uses the same effect at twice
    /// that. The sound and pivot trigger still fire if no effect object is returned.
    /// </summary>
    protected virtual void PlaySpecialBombEffect(Tile tile) {
        Vector3 effectPosition = tile.m_linkedGameObject.transform.position;
        GameObject explosionPS = EffectManager.Instance.ShowEffect(EffectType.BombExplosion);
        if (explosionPS != null) {
            explosionPS.transform.position = effectPosition;
            explosionPS.transform.localScale = new Vector3(2.25f, 2.25f, 1f);
        }

        SoundManager.Instance.PlayFX(SoundType.SpecialBombUsed);

        m_tileBoardPivotAnimator.SetTrigger(AnimatorHash.Bomb);
    }

    /// <summary>
    /// Skips the effect entirely, trigger included, when the tile's destroyedBy is
    /// special_horizontal. Otherwise a missile crosses the tile's row from x = -700 to x = 900 in
    /// one second.
    /// </summary>
    protected virtual void PlaySpecialHorizontalEffect(Tile tile) {
        if (tile.destroyedBy == TileKind.special_horizontal) return;

        Vector3 startPos = new Vector3(-700f, tile.m_linkedGameObject.transform.position.y, 0f);
        GameObject missilePS = EffectManager.Instance.ShowEffect(EffectType.Missile, startPos);
        if (missilePS != null) {
            // The negative x scale mirrors the missile so it faces the direction of travel.
            missilePS.transform.localScale = new Vector3(-1f, 1f, 1f);
            missilePS.transform.DOMove(new Vector3(900f, tile.m_linkedGameObject.transform.position.y, 0f), 1f);
        }

        m_tileBoardPivotAnimator.SetTrigger(AnimatorHash.Missile);
    }

    /// <summary>
    /// Mirrors the horizontal version on the tile's column. The missile runs from y = -600 to y =
    /// 1000, turned by -90°, and is skipped when destroyedBy is special_vertical.
    /// </summary>
    protected virtual void PlaySpecialVerticalEffect(Tile tile) {
        if (tile.destroyedBy == TileKind.special_vertical) return;

        Vector3 startPos = new Vector3(tile.m_linkedGameObject.transform.position.x, -600f, 0f);
        GameObject missilePS = EffectManager.Instance.ShowEffect(EffectType.Missile, startPos);
        if (missilePS != null) {
            missilePS.transform.localScale = Vector3.one;
            missilePS.transform.Rotate(0f, 0f, -90f);
            missilePS.transform.DOMove(new Vector3(tile.m_linkedGameObject.transform.position.x, 1000f, 0f), 1f);
        }

        m_tileBoardPivotAnimator.SetTrigger(AnimatorHash.Missile);
    }

    /// <summary>
    /// Sends a trail from the selected tile to every other matched tile. The selected tile is
    /// skipped so no trail targets its own start point.
    /// </summary>
    protected virtual void PlayColorCubeEffect(Tile selectedTile, List<Tile> matchedTiles) {
        var list = matchedTiles.GetEnumerator();

        SoundManager.Instance.PlayFX(SoundType.SpecialStarUsed);

        while (list.MoveNext()) {
            if (selectedTile == list.Current) continue;

            // The trail is spawned on the selected tile's transform and then moved to the target's
            // world position.
            var trailParticle = EffectManager.Instance.ShowEffect(EffectType.TrailParticle, selectedTile.m_linkedGameObject.transform);
            if (trailParticle != null) {
                // Each trail starts after a random 0 to 0.3 s delay and flies for 0.3 s, so the
                // burst ends within 0.6 s. trailParticle is declared inside the loop, so each
                // OnComplete lambda disables its own particle.
                trailParticle.transform.DOMove(list.Current.m_linkedGameObject.transform.position, 0.3f)
                    .SetEase(Ease.OutQuart)
                    .SetDelay(UnityEngine.Random.Range(0f, 0.3f))
                    .OnComplete(() => { trailParticle.SendMessage("Disable"); });
            }
        }
    }

    /// <summary>
    /// Unlike the color cube, every matched tile gets a trail, selectedTile included. The trail is
    /// spawned without a parent transform, so its start point is whatever EffectManager gives it.
    /// </summary>
    protected virtual void PlayCupidEffect(Tile selectedTile, List<Tile> matchedTiles) {
        var list = matchedTiles.GetEnumerator();

        SoundManager.Instance.PlayFX(SoundType.BoosterBowUsed);

        while (list.MoveNext()) {
            var trailParticle = EffectManager.Instance.ShowEffect(EffectType.CupidTrailParticle);
            if (trailParticle != null) {
                trailParticle.transform.DOMove(list.Current.m_linkedGameObject.transform.position, 0.3f)
                    .SetEase(Ease.OutQuart)
                    .SetDelay(UnityEngine.Random.Range(0f, 0.3f))
                    .OnComplete(() => { trailParticle.SendMessage("Disable"); });
            }
        }
    }

    /// <summary>
    /// Same flow as the bomb effect at 4.5 scale, with the combo bomb sound and the SuperBomb
    /// trigger.
    /// </summary>
    protected virtual void PlaySpecialSuperBombEffect(Tile tile) {
        Vector3 effectPosition = tile.m_linkedGameObject.transform.position;
        GameObject explosionPS = EffectManager.Instance.ShowEffect(EffectType.BombExplosion);
        if (explosionPS != null) {
            explosionPS.transform.position = effectPosition;
            explosionPS.transform.localScale = new Vector3(4.5f, 4.5f, 1f);
        }

        SoundManager.Instance.PlayFX(SoundType.ComboBombBomb);

        m_tileBoardPivotAnimator.SetTrigger(AnimatorHash.SuperBomb);
    }

    /// <summary>
    /// Same path as the horizontal missile, but with the BombMissile effect. It has no destroyedBy
    /// guard and plays the combo sound.
    /// </summary>
    protected virtual void PlaySpecialBombMissileHorizontalEffect(Tile tile) {
        Vector3 startPos = new Vector3(-700f, tile.m_linkedGameObject.transform.position.y, 0f);
        GameObject bombMissilePS = EffectManager.Instance.ShowEffect(EffectType.BombMissile, startPos);
        if (bombMissilePS != null) {
            bombMissilePS.transform.localScale = new Vector3(-1f, 1f, 1f);
            bombMissilePS.transform.DOMove(new Vector3(900f, tile.m_linkedGameObject.transform.position.y, 0f), 1f);
        }

        SoundManager.Instance.PlayFX(SoundType.ComboMissileBomb);

        m_tileBoardPivotAnimator.SetTrigger(AnimatorHash.BombMissile);
    }

    /// <summary>
    /// Vertical counterpart of the bomb-missile sweep, from y = -600 to y = 1000, also without a
    /// destroyedBy guard.
    /// </summary>
    protected virtual void PlaySpecialBombMissileVerticalEffect(Tile tile) {
        Vector3 startPos = new Vector3(tile.m_linkedGameObject.transform.position.x, -600f, 0f);
        GameObject missilePS = EffectManager.Instance.ShowEffect(EffectType.BombMissile, startPos);
        if (missilePS != null) {
            missilePS.transform.localScale = new Vector3(1f, 1f, 1f);
            missilePS.transform.Rotate(0f, 0f, -90f);
            missilePS.transform.DOMove(new Vector3(tile.m_linkedGameObject.transform.position.x, 1000f, 0f), 1f);
        }

        SoundManager.Instance.PlayFX(SoundType.ComboMissileBomb);

        m_tileBoardPivotAnimator.SetTrigger(AnimatorHash.BombMissile);
    }

    /// <summary>
    /// Handles a matched generator tile and returns false only when an ObjectMaker's goal no longer
    /// needs its tile. ItemMaker returns true with no effect. Every other kind shows an explosion
    /// and raises its counter, which GeneratorTileProcess spends once it reaches 3.
    /// </summary>
    protected bool GeneratorTileMatchProcess(Tile tile) {
        if (tile.m_kind == TileKind.ObjectMaker) {
            // 먼저, 현재 필요한 타일인지 체크한다. 다 찼다면 생성을 멈춘다.
            bool needThisTile = m_clearConditionChecker.NeedThisTile(tile);
            // Returning before AddGeneratedCount means a satisfied goal stops counting and shows
            // no toast.
            if (!needThisTile) return false;

            UIGame ui = (UIGame)UIManager.Instance.GetUI(UIType.kGame);
            // Without the game UI the toast flies toward the world origin.
            Vector3 targetPosition = (ui == null) ? Vector3.zero : ui.GetGoalImagePosition(tile);


            EffectManager.Instance.ShowEffect(EffectType.ToasterOverlayAnimation, tile.m_linkedGameObject.transform);
            SoundManager.Instance.PlayFX(SoundType.BlockPiggyBankCoin);

            GameObject flyToast = EffectManager.Instance.ShowEffect(EffectType.FlyingToast, tile.m_linkedGameObject.transform);

            // The generated count is recorded at once, before the toast lands, so goal checks in
            // the same turn already include it.
            m_clearConditionChecker.AddGeneratedCount(tile, 1);

            Vector3 randomPoint = TileUtility.GetRandomWaypoint(tile.m_linkedGameObject.transform.position, targetPosition);
            if (flyToast != null) {
                // Clears any tween still attached to the toast's transform so the new path does
                // not compete with an old one.
                DOTween.Kill(flyToast.transform, false);

                // The toast curves through a random waypoint to the goal icon in 0.7 s. On arrival
                // it is disabled, the goal display is refreshed and a goal effect plays at the
                // icon.
                flyToast.transform.DOPath(new Vector3[] { randomPoint, targetPosition }, 0.7f, PathType.CatmullRom, PathMode.Full3D).SetEase(Ease.InOutQuart).OnComplete(
                    () => {
                        // Do FlyingTile Disable
                        flyToast.SendMessage("Disable");

                        // Update game goal
                        ui.UpdateGameGoal(TileKind.none, TileColorInfo.none);
                        EffectManager.Instance.ShowEffect(EffectType.GoalEffect, targetPosition);
                    }
                );
            }
        }
        else {
            if (tile.m_kind == TileKind.ItemMaker) return true;

            EffectManager.Instance.ShowEffect(EffectType.NormalExplosion, tile.m_linkedGameObject.transform);
            // For example, three matches on a BalloonMaker take m_count from 0 to 3, which
            // triggers its spawn on the next GeneratorTileProcess.
            tile.m_count++;    // ++count and changed sprite
            tile.m_linkedGameObject.GetComponent<TileView>().SetCount(tile.m_count);
        }

        return true;
    }
    

    /// <summary>
    /// Coroutine run after matching that spends charged generators. A BalloonMaker or WrapMaker
    /// with m_count of 3 or more is reset to 0 and affects up to three distinct random tiles.
    /// IceMaker, ItemMaker and ObjectMaker do nothing here.
    /// </summary>
    private IEnumerator GeneratorTileProcess() {
        List<Tile> generatorTiles = m_tileBoard.GetGeneratorTiles();
        if (generatorTiles == null || generatorTiles.Count == 0) yield break;

        List<Tile> selectedTiles = new List<Tile>();

        // Ensures the 0.3 s pause happens only once per call, before the first generator that
        // fires, not once per generator.
        bool waitForTileFill = true;
        foreach (Tile generatorTile in generatorTiles) {
            TileView generatorTileView = generatorTile.m_linkedGameObject.GetComponent<TileView>();

            if (generatorTile.m_kind == TileKind.IceMaker) {
            } else if (generatorTile.m_kind == TileKind.BalloonMaker) {
                // Tiles are changed to NormalLightObject in the model at once, but their sprites
                // change only after the flight finishes further down.
                if (generatorTile.m_count >= 3) {
                    if (waitForTileFill) {
                        waitForTileFill = false;
                        yield return Yielders.WaitForSeconds(0.3f);
                    }

                    generatorTile.m_count = 0;
                    generatorTileView.SetCount(generatorTile.m_count);

                    List<Tile> transformableTiles = m_tileBoard.GetTransformableTiles();

                    for (int i = 0; i < 3; i++) {
                        // Fewer than three candidates means fewer tiles are converted; none means
                        // the loop ends at once.
                        if (transformableTiles.Count == 0) break;

                        Tile randomTile = transformableTiles[UnityEngine.Random.Range(0, transformableTiles.Count)];
                        // Removing the pick from the candidate list keeps the three picks
                        // distinct.
                        transformableTiles.Remove(randomTile);
                        selectedTiles.Add(randomTile);
                        randomTile.m_kind = TileKind.NormalLightObject;

                        GameObject flyingBeachball = EffectManager.Instance.ShowEffect(EffectType.FlyingBeachball, generatorTile.m_linkedGameObject.transform);
                        if (flyingBeachball != null) {
                            // The waypoint row is drawn from the generator row up to but excluding
                            // the target row, minus one, and the column is the integer midpoint.
                            // For example, generator (2,3) and target (6,7) give rows 1 to 4 and
                            // column 5.
                            Vector3 randomPos = TileUtility.RowColumnToPosition(
                                CurrentStageRow,
                                CurrentStageColumn,
                                CurrentStageWidth,
                                CurrentStageHeight,
                                UnityEngine.Random.Range(generatorTile.m_row, randomTile.m_row) - 1, (generatorTile.m_column + randomTile.m_column) / 2);
                            flyingBeachball.transform.DOPath(new Vector3[] { randomPos, randomTile.m_linkedGameObject.transform.position }, 1f, PathType.CatmullRom, PathMode.Full3D).SetEase(Ease.OutQuad);
                        }
                    }
                }
            } else if (generatorTile.m_kind == TileKind.WrapMaker) {
                if (generatorTile.m_count >= 3) {
                    if (waitForTileFill) {
                        waitForTileFill = false;
                        yield return Yielders.WaitForSeconds(0.3f);
                    }

                    generatorTile.m_count = 0;
                    generatorTile.m_linkedGameObject.GetComponent<TileView>().SetCount(generatorTile.m_count);

                    // Only tiles without a wrapper are candidates, so a tile is not wrapped twice.
                    List<Tile> bubblableTiles = m_tileBoard.GetWrapperlessTiles();

                    for (int i = 0; i < 3; i++) {
                        if (bubblableTiles.Count == 0) break;

                        Tile randomTile = bubblableTiles[UnityEngine.Random.Range(0, bubblableTiles.Count)];
                        bubblableTiles.Remove(randomTile);
                        selectedTiles.Add(randomTile);

                        // The wrapper model and its pooled view are created and shown at once.
                        // Only the bubble flight is decorative.
                        TileWrapper wrapper = m_tileBoard.AddWrapperAt(TileKind.UpperlayerWrap, randomTile.m_row, randomTile.m_column, 0);
                        wrapper.m_linkedGameObject = m_tileWrapperBoardView.Pop();
                        wrapper.m_linkedGameObject.GetComponent<TileWrapperView>().SetSprite(wrapper);
                        wrapper.m_linkedGameObject.transform.localPosition = TileUtility.RowColumnToPosition(CurrentStageRow, CurrentStageColumn, CurrentStageWidth, CurrentStageHeight, randomTile.m_row, randomTile.m_column);
                        wrapper.m_linkedGameObject.GetComponent<Animator>().Play(AnimatorHash.Show);

                        GameObject flyingBeachball = EffectManager.Instance.ShowEffect(EffectType.FlyingBubble, generatorTile.m_linkedGameObject.transform);
                        if (flyingBeachball != null) {
                            // Same waypoint scheme as the balloon but without the -1 row offset.
                            Vector3 randomPos = TileUtility.RowColumnToPosition(
                                CurrentStageRow,
                                CurrentStageColumn,
                                CurrentStageWidth,
                                CurrentStageHeight,
                                UnityEngine.Random.Range(generatorTile.m_row, randomTile.m_row), (generatorTile.m_column + randomTile.m_column) / 2);
                            flyingBeachball.transform.DOPath(new Vector3[] { randomPos, randomTile.m_linkedGameObject.transform.position }, 1f, PathType.CatmullRom, PathMode.Full3D).SetEase(Ease.InOutCubic);
                        }
                    }
                }
            } else if (generatorTile.m_kind == TileKind.ItemMaker || generatorTile.m_kind == TileKind.ObjectMaker)
            {
                // 생성 처리는 GeneratorTileMatchProcess에서 하고 있음
            }
        }

        // Waiting one second matches the one-second flights, so converted tiles change sprite as
        // the ball or bubble lands.
        if (selectedTiles.Count > 0) {
            yield return Yielders.WaitForSeconds(1f);

            for (int i = 0; i < selectedTiles.Count; i++) {
                TileView tileView = selectedTiles[i].m_linkedGameObject.GetComponent<TileView>();
                tileView.SetSpriteFor(selectedTiles[i]);
            }
        }
    }

    /// <summary>
    /// A Lever toggles m_count between 0 and 1 and mirrors that in m_switchOn on each match. A
    /// Switch only latches from 0 to 1 here; SwitchAllOff is what resets it.
    /// </summary>
    protected void SwitchTileMatchProcess(Tile tile) {
        if (tile.m_kind == TileKind.Lever) {
            if (tile.m_count == 0) {
                tile.m_count = 1;
                m_switchOn = true;
            } else {
                tile.m_count = 0;
                m_switchOn = false;
            }

            if (tile.m_linkedGameObject != null) {
                tile.m_linkedGameObject.GetComponent<TileView>().SetSpriteFor(tile);
            }
        } else if (tile.m_kind == TileKind.Switch) {
            if (tile.m_count == 0) {
                tile.m_count = 1;

                if (tile.m_linkedGameObject != null) {
                    tile.m_linkedGameObject.GetComponent<TileView>().SetSpriteFor(tile);
                }
            }
        }
    }

    /// <summary>
    /// Only non-null Switch entries are checked; levers and nulls in the list are ignored. A list
    /// with no Switch entries counts as all on.
    /// </summary>
    protected bool IsSwitchAllOn() {
        var e = m_tileBoard.m_onOffSwitchList.GetEnumerator();
        while (e.MoveNext()) {
            if (e.Current == null) continue;
            if (e.Current.m_kind != TileKind.Switch) continue;

            if (e.Current.m_count == 0) return false;
        }

        return true;
    }

    /// <summary>
    /// Resets every Switch to 0 and refreshes its sprite. Levers are left untouched.
    /// </summary>
    protected void SwitchAllOff() {
        var e = m_tileBoard.m_onOffSwitchList.GetEnumerator();
        while (e.MoveNext()) {
            if (e.Current == null) continue;
            if (e.Current.m_kind != TileKind.Switch) continue;

            e.Current.m_count = 0;
            if (e.Current.m_linkedGameObject != null) {
                e.Current.m_linkedGameObject.GetComponent<TileView>().SetSpriteFor(e.Current);
            }
        }
    }

    /// <summary>
    /// Nothing happens when there are no silos and no magic-hat generators. Switches are reset
    /// before generation, so they must all be hit again for the next spawn.
    /// </summary>
    private IEnumerator SwitchTileProcess() {
        if (m_tileBoard.m_siloList.Count == 0 && m_tileBoard.m_generatorLikeMagicHatList.Count == 0) yield break;

        if (IsSwitchAllOn()) {
            SwitchAllOff();

            if (m_tileBoard.m_siloList.Count > 0) {
                // Waiting on each nested coroutine runs the silo spawn fully before the magic-hat
                // spawn.
                yield return StartCoroutine(SiloGenerateProcess());
            }

            if (m_tileBoard.m_generatorLikeMagicHatList.Count > 0) {
                yield return StartCoroutine(GeneratorLikeMagicHatGenerateProcess());
            }
        }
    }

    /// <summary>
    /// Shows smoke on every UnderlayerItemMaker silo, waits one second, then fills each silo cell
    /// with a random magic-hat tile.
    /// </summary>
    private IEnumerator SiloGenerateProcess() {
        foreach (TileUnderlay silo in m_tileBoard.m_siloList) {
            if (silo == null) continue;
            if (silo.m_kind != TileKind.UnderlayerItemMaker) continue;

            EffectManager.Instance.ShowEffect(EffectType.SiloSmoke, silo.m_linkedGameObject.transform);
        }
        yield return Yielders.WaitForSeconds(1f);

        foreach (TileUnderlay silo in m_tileBoard.m_siloList) {
            Tile tile = m_tileBoard.GetTileAt(silo.m_row, silo.m_column);
            // An existing tile is reused in place: only its kind and color change, and its count
            // stays as it was.
            if (tile != null) {
                var tileInfo = CurrentStage.GetRandomTileInfoCreatedByMagicHat();
                tile.m_kind = (TileKind)tileInfo.kind;
                tile.m_colorInfo = (TileColorInfo)tileInfo.color;

                TileView tileView = tile.m_linkedGameObject.GetComponent<TileView>();
                tileView.SetSpriteFor(tile);
                tileView.m_animator.Play(AnimatorHash.OutFromPortal);
            } else {
                var tileInfo = CurrentStage.GetRandomTileInfoCreatedByMagicHat();
                // An empty cell gets a new tile with its count from the tile info and a pooled
                // view placed directly on the cell.
                Tile newTile = m_tileBoard.CreateTile((TileKind)tileInfo.kind, (TileColorInfo)tileInfo.color, tileInfo.count, silo.m_row, silo.m_column);

                newTile.m_linkedGameObject = m_tileBoardView.Pop();
                newTile.m_linkedGameObject.SetActive(true);
                TileView tileView = newTile.m_linkedGameObject.GetComponent<TileView>();
                tileView.Reset();
                tileView.Initialize(newTile.m_kind, newTile.m_colorInfo, newTile.m_row, newTile.m_column);
                newTile.m_linkedGameObject.transform.localPosition = TileUtility.RowColumnToPosition(
                    CurrentStageRow,
                    CurrentStageColumn,
                    CurrentStageWidth,
                    CurrentStageHeight,
                    newTile.m_row, newTile.m_column);

                // Sprite
                tileView.SetSpriteFor(newTile);

                // Animator.Play(OutFromPortal)
                tileView.m_animator.Play(AnimatorHash.OutFromPortal);
            }
        }
    }

    /// <summary>
    /// Each ItemMaker spawns one random tile into the neighbour picked by its m_count: 0 gives
    /// column+1, 1 gives column-1, 2 gives row-1 and 3 gives row+1. For example, a generator at
    /// (4,4) with count 1 targets (4,3). Any other count leaves the target at (-1,-1) for the
    /// location check.
    /// </summary>
    private IEnumerator GeneratorLikeMagicHatGenerateProcess() {
        foreach (Tile generatoring in m_tileBoard.m_generatorLikeMagicHatList) {
            if (generatoring == null) continue;
            if (generatoring.m_kind != TileKind.ItemMaker) continue;

            EffectManager.Instance.ShowEffect(EffectType.SiloSmoke, generatoring.m_linkedGameObject.transform);
        }
        yield return Yielders.WaitForSeconds(1f);

        foreach (Tile generatoring in m_tileBoard.m_generatorLikeMagicHatList) {
            if (generatoring == null) continue;
            if (generatoring.m_kind != TileKind.ItemMaker) continue;

            Tile tile = null;

            int targetRow = -1;
            int targetColumn = -1;

            if (generatoring.m_count == 2) {
                targetRow = generatoring.m_row - 1;
                targetColumn = generatoring.m_column;
            } else if (generatoring.m_count == 3) {
                targetRow = generatoring.m_row + 1;
                targetColumn = generatoring.m_column;
            } else if (generatoring.m_count == 1) {
                targetRow = generatoring.m_row;
                targetColumn = generatoring.m_column - 1;
            } else if (generatoring.m_count == 0) {
                targetRow = generatoring.m_row;
                targetColumn = generatoring.m_column + 1;
            }

            // Targets outside the board are skipped, so generators on an edge may spawn nothing.
            if (m_tileBoard.IsValidTileLocation(targetRow, targetColumn) == false) continue;

            tile = m_tileBoard.GetTileAt(targetRow, targetColumn);

            // remove existing tile
            if (tile != null) {
                // The replaced tile is removed from the spawn checker's tally before it is
                // destroyed, keeping the on-board counts in line with the board.
                m_tileSpawnChecker.RemoveOnBoard(tile.m_kind, tile.m_colorInfo);

                tile.DestroyImmediately();
            }

            var tileInfo = CurrentStage.GetRandomTileInfoCreatedByMagicHat();
            Tile newTile = m_tileBoard.CreateTile((TileKind)tileInfo.kind, (TileColorInfo)tileInfo.color, tileInfo.count, targetRow, targetColumn);

            newTile.m_linkedGameObject = m_tileBoardView.Pop();
            newTile.m_linkedGameObject.SetActive(true);
            TileView tileView = newTile.m_linkedGameObject.GetComponent<TileView>();
            tileView.Reset();
            tileView.Initialize(newTile.m_kind, newTile.m_colorInfo, newTile.m_row, newTile.m_column);
            // The view starts on the generator's own cell and is then tweened to the target cell,
            // so the tile appears to come out of the generator.
            newTile.m_linkedGameObject.transform.localPosition = TileUtility.RowColumnToPosition(
                CurrentStageRow,
                CurrentStageColumn,
                CurrentStageWidth,
                CurrentStageHeight,
                generatoring.m_row, generatoring.m_column);

            // Sprite
            tileView.SetSpriteFor(newTile);

            // Animator.Play(OutFromPortal)
            tileView.m_animator.Play(AnimatorHash.OutFromPortal);

            Vector3 targetLocation = TileUtility.RowColumnToPosition(
                CurrentStageRow,
                CurrentStageColumn,
                CurrentStageWidth,
                CurrentStageHeight,
                newTile.m_row, newTile.m_column);

            // The model already sits at the target cell; only the view moves, over 0.5 s.
            newTile.m_linkedGameObject.transform.DOLocalMove(targetLocation, 0.5f);
        }
    }

    public void SetInputAvailable() {
        m_inputable = true;
    }

    /// <summary>
    /// Loads the game constants and resets the tile board retry-probability state to a current
    /// value of 0 and no pending reset; the maximum comes from the constants.
    /// </summary>
    public override void Initialize() {
        m_gameConstData = LogicDataManager.Instance.GameConstantsDataStorage.GameConstantsData;
        m_tileBoardInitializeRetryProbabMax = m_gameConstData.TileBoardInitializeRetryProbMax;
        m_tileBoardInitializeRetryProbCurrent = 0;
        m_needTileBoardInitializeRetryProbReset = false;
    }
}
