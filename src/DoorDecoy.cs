/*
 * Mirrors a Door obstacle's look with the decoy's own sprite renderers. UpdateVisuals shows only
 * the parts the door currently shows. It picks the main and bloom sprites from the space-separated
 * VisualState string and copies sort orders across. CopyPosition takes a snapshot of the door's
 * renderer transforms and occupied cells. OnSave and OnLoad store each renderer's position,
 * rotation, scale and sort order as a pipe-separated string under a fixed key per part. Both
 * UpdateVisuals and CopyPosition first look up the Door component on the obstacle, and they log an
 * error and stop when there is none.
 */
using MELLAFEN;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MELLAFEN
{
    public class DoorDecoy : RenderDecoy
    {
        /// <summary>
        /// Part renderers may be left unassigned, and their uses below check for null, except that
        /// UpdateVisuals writes _obj.sprite without a check, so _obj must be assigned.
        /// </summary>
        [SerializeField] private SpriteRenderer _verticalTop;
        [SerializeField] private SpriteRenderer _upperDoorPart;
        [SerializeField] private SpriteRenderer _underDoorCover;
        [SerializeField] private SpriteRenderer _bloomLight;
        [SerializeField] private SpriteRenderer _obj;
        /// <summary>
        /// The orientation this decoy was set up for; UpdateVisuals compares it with the parsed
        /// orientation but only logs a mismatch and still applies the sprites.
        /// </summary>
        [SerializeField] Door.Orientation _orientation;

        public Door.Orientation Orientation => _orientation;

        private void EnableParts(Door door)
        {
            // A part is shown only when the door's matching renderer exists, its own GameObject is
            // active (activeSelf, not activeInHierarchy) and the renderer is enabled; an
            // unassigned decoy part is skipped.
            void EnablePart(SpriteRenderer own, SpriteRenderer other)
            {
                if (own == null) return;
                own.enabled = (other != null
                    && other.gameObject.activeSelf
                    && other.enabled);
            }
            EnablePart(_verticalTop, door.VerticalTopCover);
            // The door's upper renderer is reached through its animator, so with no animator the
            // decoy's upper part has to be hidden explicitly.
            if (door.FrontFrameAnimator != null)
                EnablePart(_upperDoorPart, door.FrontFrameAnimator.Renderer);
            else if(_upperDoorPart != null)
                _upperDoorPart.enabled = false;
            EnablePart(_underDoorCover, door.UnderDoorCover);
            EnablePart(_bloomLight, door.BloomLight);
        }

        public override void UpdateVisuals(MapObstacle mapObstacle, bool onRestore = false)
        {
            if (!TryGetDoor(mapObstacle, out var door))
            {
                Debug.LogError("Tried to initialize DoorDecoy with not a door!");
                return;
            }

            EnableParts(door);

            Sprite objSprite = null;
            Sprite bloomSprite = null;

            GetDoorState(out Door.DoorState doorState,
                out Door.DamagedState damagedState, out Door.Orientation orientation);

            if (_orientation != orientation)
                Debug.Log("Wrong DoorDecoy!");

            // A closed door shows frame 0 of the open sequences and an opened door shows their
            // last frame.
            switch (doorState)
            {
                case Door.DoorState.Closed:
                    switch (damagedState)
                    {
                        case Door.DamagedState.Normal:
                            objSprite = door.OpenUndamagedDoorSprites[0];
                            if (_bloomLight != null
                                && door.BloomLight != null)
                                bloomSprite = door.OpenUndamagedBloomLightSprites[0];
                            break;
                        case Door.DamagedState.Damaged:
                            objSprite = door.OpenDamagedDoorSprites[0];
                            if (_bloomLight != null
                                && door.BloomLight != null)
                                bloomSprite = door.OpenDamagedBloomLightSprites[0];
                            break;
                    }
                    break;
                // Blocked takes the last frame of the block sequences; with 5 sprites that is
                // index 4, and an empty array throws.
                case Door.DoorState.Blocked:
                    switch (damagedState)
                    {
                        case Door.DamagedState.Normal:
                            objSprite = door.BlockUndamagedDoorSprites[door.BlockUndamagedDoorSprites.Length - 1];
                            if (_bloomLight != null
                                && door.BloomLight != null)
                                bloomSprite = door.BlockUndamagedBloomLightSprites[door.BlockUndamagedBloomLightSprites.Length - 1];
                            break;
                        case Door.DamagedState.Damaged:
                            objSprite = door.BlockDamagedDoorSprites[door.BlockDamagedDoorSprites.Length - 1];
                            if (_bloomLight != null
                                && door.BloomLight != null)
                                bloomSprite = door.BlockDamagedBloomLightSprites[door.BlockDamagedBloomLightSprites.Length - 1];
                            break;
                    }
                    break;
                // Shattered1 maps to index 0 and Shattered2 to index 1; any other damaged state
                // leaves objSprite null.
                case Door.DoorState.Shattered:
                    switch (damagedState)
                    {
                        case Door.DamagedState.Shattered1:
                            objSprite = door.ShatteredSprites[0];
                            break;
                        case Door.DamagedState.Shattered2:
                            objSprite = door.ShatteredSprites[1];
                            break;
                    }
                    break;
                // Non-collapsed remains use index 2, so ShatteredSprites needs at least three
                // entries here.
                case Door.DoorState.Remains:
                    if (damagedState == Door.DamagedState.Collapsed)
                        objSprite = door.CollapsedSprite;
                    else
                        objSprite = door.ShatteredSprites[2];
                    break;
                case Door.DoorState.Opened:
                    objSprite = damagedState == Door.DamagedState.Normal
                        ? door.OpenUndamagedDoorSprites[door.OpenUndamagedDoorSprites.Length - 1]
                        : door.OpenDamagedDoorSprites[door.OpenDamagedDoorSprites.Length - 1];
                    // The bloom sprite is chosen only when both open bloom arrays are non-empty;
                    // the assignment further down still applies it only if both bloom renderers
                    // exist.
                    if (door.OpenDamagedBloomLightSprites.Length > 0
                        && door.OpenUndamagedBloomLightSprites.Length > 0)
                        bloomSprite = damagedState == Door.DamagedState.Normal
                            ? door.OpenUndamagedBloomLightSprites[door.OpenUndamagedBloomLightSprites.Length - 1]
                            : door.OpenDamagedBloomLightSprites[door.OpenDamagedBloomLightSprites.Length - 1];
                    break;
            }

            // objSprite stays null for any state pair not handled above, which clears the main
            // sprite.
            _obj.sprite = objSprite;

            if (_verticalTop != null
                && door.VerticalTopCover != null)
                _verticalTop.sprite = door.VerticalTopCover.sprite;

            if (_underDoorCover != null
                && door.UnderDoorCover != null)
                _underDoorCover.sprite = door.UnderDoorCover.sprite;

            // Must run after objSprite is chosen, since the front sprite is looked up from it.
            SetFrontSprite(door, objSprite);

            if (_bloomLight != null
                && door.BloomLight != null)
                _bloomLight.sprite = bloomSprite;

            SetSortingOrders(door);
        }

        private void SetSortingOrders(Door otherDoor)
        {
            // The main renderer takes the door's CurrentSortingOrder rather than a renderer's own
            // order; this is gated on the obstacle having a renderer.
            if (_obj != null
                && otherDoor.MapObstacle.Renderer != null)
                _obj.sortingOrder = otherDoor.CurrentSortingOrder;

            if (_verticalTop != null
                && otherDoor.VerticalTopCover != null)
                _verticalTop.sortingOrder = otherDoor.VerticalTopCover.sortingOrder;

            if (_upperDoorPart != null
                && otherDoor.FrontFrameAnimator != null)
                _upperDoorPart.sortingOrder = otherDoor.FrontFrameAnimator.Renderer.sortingOrder;

            if (_underDoorCover != null
                && otherDoor.UnderDoorCover != null)
                _underDoorCover.sortingOrder = otherDoor.UnderDoorCover.sortingOrder;

            if (_bloomLight != null
                && otherDoor.BloomLight != null)
                _bloomLight.sortingOrder = otherDoor.BloomLight.sortingOrder;
        }

        protected override void CopyPosition(MapObstacle obstacle)
        {
            // Copies world position and rotation, but writes the source's world scale into the
            // destination's local scale, so scales match only if the destination's parent is
            // unscaled.
            void CopyRenderer(SpriteRenderer source, SpriteRenderer destination)
            {
                if (source == null || destination == null)
                    return;

                destination.transform.position = source.transform.position;
                destination.transform.rotation = source.transform.rotation;
                destination.transform.localScale = source.transform.lossyScale;
                destination.sortingOrder = source.sortingOrder;
            }

            if (!TryGetDoor(obstacle, out var door))
            {
                Debug.LogError("Incorrect mapObstacle!");
                return;
            }

            // Parts are enabled first so that copied transforms land on renderers in the same
            // visibility state as the door's.
            EnableParts(door);

            CopyRenderer(door.VerticalTopCover, _verticalTop);
            // The upper part has a source only through the front frame animator.
            if (door.FrontFrameAnimator != null)
                CopyRenderer(door.FrontFrameAnimator.Renderer, _upperDoorPart);
            CopyRenderer(door.UnderDoorCover, _underDoorCover);
            CopyRenderer(door.BloomLight, _bloomLight);

            CopyRenderer(obstacle.Renderer, _obj);

            // A new list copies the cells, so later changes to the obstacle's list do not reach
            // the decoy.
            OccupiedCells = new List<CellPosition>(obstacle.OccupiedCells);
        }

        protected override SimpleJSON.JSONNode OnSave()
        {
            return SavePosition();
        }

        protected override void OnLoad(SimpleJSON.JSONNode node)
        {
            LoadPosition(node);
        }

        private SimpleJSON.JSONNode SavePosition()
        {
            SimpleJSON.JSONObject node = new SimpleJSON.JSONObject();

            // Writes "position|rotation|scale|order", with rotation as Euler angles and scale as
            // local scale; an unassigned renderer writes no key.
            void SaveRenderer(string key, SpriteRenderer renderer)
            {
                if (renderer == null)
                    return;

                var position = Vector3ToString(renderer.transform.position);
                var rotation = Vector3ToString(renderer.transform.eulerAngles);
                var scale = Vector3ToString(renderer.transform.localScale);
                var order = renderer.sortingOrder.ToString();
                node[key] = new SimpleJSON.JSONString($"{position}|{rotation}|{scale}|{order}");
            }

            SaveRenderer("VerticalTop", _verticalTop);
            SaveRenderer("UpperDoorPart", _upperDoorPart);
            SaveRenderer("UnderDoorCover", _underDoorCover);
            SaveRenderer("BloomLight", _bloomLight);
            SaveRenderer("Obj", _obj);

            return node;
        }

        private void LoadPosition(SimpleJSON.JSONNode node)
        {
            void LoadRenderer(string key, SpriteRenderer renderer)
            {
                if (renderer == null || node[key] == null)
                    return;

                // Fields are read back in the order SaveRenderer wrote them; a missing key is
                // skipped, while a value with fewer than four fields or a non-integer order
                // throws.
                var data = node[key].Value.Split('|'); int i = 0;
                renderer.transform.position = LoadVector3(data[i++]);
                renderer.transform.eulerAngles = LoadVector3(data[i++]);
                renderer.transform.localScale = LoadVector3(data[i++]);
                renderer.sortingOrder = int.Parse(data[i++]);
            }

            LoadRenderer("VerticalTop", _verticalTop);
            LoadRenderer("UpperDoorPart", _upperDoorPart);
            LoadRenderer("UnderDoorCover", _underDoorCover);
            LoadRenderer("BloomLight", _bloomLight);
            LoadRenderer("Obj", _obj);
        }

        /// <summary>
        /// Back and front sprite lists are index-aligned: a back sprite at index 3 selects the
        /// front sprite at index 3. A sprite not in the back list, including null, clears the upper
        /// part.
        /// </summary>
        private void SetFrontSprite(Door doorComponent, Sprite sprite)
        {
            if (_upperDoorPart == null) return;
            if (!doorComponent.AllDoorBackSprites.Contains(sprite))
            {
                _upperDoorPart.sprite = null;
                return;
            }
            _upperDoorPart.sprite = doorComponent.AllDoorFrontSprites[doorComponent.AllDoorBackSprites.IndexOf(sprite)];
        }

        /// <summary>
        /// VisualState must hold at least three space-separated enum names in this order, such as
        /// "Blocked Damaged" followed by an orientation name. Extra tokens are ignored, too few
        /// throws, and Enum.Parse throws on an unknown name.
        /// </summary>
        private void GetDoorState(out Door.DoorState doorState,
            out Door.DamagedState damagedState, out Door.Orientation orientation)
        {
            var data = VisualState.Split(' '); int i = 0;
            doorState = Enum.Parse<Door.DoorState>(data[i++]);
            damagedState = Enum.Parse<Door.DamagedState>(data[i++]);
            orientation = Enum.Parse<Door.Orientation>(data[i++]);
        }

        /// <summary>
        /// Looks only on the obstacle's own GameObject, not its children or parents.
        /// </summary>
        private bool TryGetDoor(MapObstacle mapObstacle, out Door door)
        {
            return mapObstacle.TryGetComponent(out door);
        }
    }
}
