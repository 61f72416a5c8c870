/*
 * Builds droplines, the ordered cell paths that falling tiles follow down a column and through
 * In/Out portal pairs, from a stage spec. Each line is stored under a key made from its start
 * cell. Tile views then ask for the line that holds a cell, the portal at a cell, and the portal
 * linked to another.
 */
using System;
using System.Collections.Generic;
using PelbeLor.Library;

/// <summary>
/// In a dropline, the constructor's default Out only means the cell has no In portal; MakeDropLine
/// sets In where one exists. Contains compares all three fields by value.
/// </summary>
public struct RowColumn
{
    public int row;
    public int column;
    public ProtoBufClientData.Portal.Type hasPortalType;

    public RowColumn(int row, int column)
    {
        this.row = row;
        this.column = column;
        this.hasPortalType = ProtoBufClientData.Portal.Type.Out;
    }
}

public class PortalManager
{
    public Dictionary<int, List<RowColumn>> m_dropLines = new Dictionary<int, List<RowColumn>>();

    /// <summary>
    /// For example, (3, 7) becomes 307; keys are distinct only while column stays below 100.
    /// </summary>
    public int GetPortalKey(int row, int column)
    {
        return row * 100 + column;
    }

    /// <summary>
    /// Each column is scanned top-down to its first cell that has a tile. If that cell has no
    /// portal or an In portal, a line starts there and is stored when non-empty; an Out portal cell
    /// gets no line, because its tiles arrive through the portal. Lines for spawners come from
    /// GameManager's board, not the board argument, and Dictionary.Add throws if a spawner's key is
    /// already stored.
    /// </summary>
    public void Initialize(StageSpec stageSpec, TileBoard board)
    {
        for (int column = 0; column < stageSpec.Column; ++column)
        {
            for (int row = 0; row < stageSpec.Row; ++row)
            {
                // not exist tile
                if (stageSpec.TileKindPreset[row * stageSpec.Column + column] == 0)
                {
                    continue;
                }

                ProtoBufClientData.Portal foundPortal = stageSpec.PortalList.Find(portal =>
                {
                    return portal.IsLocatedIn(row, column);
                });

                // normal
                if (foundPortal == null || foundPortal.PortalType == ProtoBufClientData.Portal.Type.In)
                {
                    var dropline = MakeDropLine(row, column, stageSpec);
                    if (dropline.Count != 0)
                    {
                        m_dropLines.Add(GetPortalKey(row, column), dropline);
                    }
                    break;
                }
                else if (foundPortal.PortalType == ProtoBufClientData.Portal.Type.Out)
                {
                    break;
                }
            }
        }

        // make dropline starting at ETC tile spawners
        foreach (Tile etcSpawner in GameManager.Instance.m_tileBoard.m_etcTileSpawner)
        {
            var dropline = MakeDropLine(etcSpawner.m_row, etcSpawner.m_column, stageSpec, true);
            m_dropLines.Add(GetPortalKey(etcSpawner.m_row, etcSpawner.m_column), dropline);
        }
    }

    /// <summary>
    /// Walks down from the start cell, skipping empty cells. A spawner cell ends the line unless
    /// the flag is set, and the flag admits only the first spawner met. An Out portal cell ends the
    /// line unless the cell was just reached through an In portal.
    /// </summary>
    public List<RowColumn> MakeDropLine(int startRow, int startColumn, StageSpec stageSpec, bool continueWhenFindBlockMaker = false)
    {
        List<RowColumn> dropline = new List<RowColumn>();

        int row = startRow;
        int currentColumn = startColumn;

        bool skipPortalCheckingForNextTile = false;

        for (; row < stageSpec.Row; ++row)
        {
            byte kind = stageSpec.TileKindPreset[row * stageSpec.Column + currentColumn];
            if (kind == 0)
            {
                continue;
            }

            // block maker
            if (kind == (int)TileKind.etc_tileSpawner)
            {
                if (continueWhenFindBlockMaker == false)
                {
                    break;
                }
                // Cleared so only the spawner at the start is passed over; any further spawner
                // cell below still ends the line.
                continueWhenFindBlockMaker = false;
            }

            var foundPortals = stageSpec.PortalList.FindAll(portal =>
            {
                return portal.IsLocatedIn(row, currentColumn);
            });

            var awayPortal = foundPortals.Find(portal =>
            {
                return portal.PortalType == ProtoBufClientData.Portal.Type.Out;
            });

            if (awayPortal != null)
            {
                if (awayPortal != null && skipPortalCheckingForNextTile == false)
                {
                    break;
                }
            }

            skipPortalCheckingForNextTile = false;

            RowColumn pathInfo = new RowColumn(row, currentColumn);

            ProtoBufClientData.Portal inPortal = foundPortals.Find(portal =>
            {
                return portal.PortalType == ProtoBufClientData.Portal.Type.In;
            });

            if (inPortal != null)
            {
                pathInfo.hasPortalType = ProtoBufClientData.Portal.Type.In;

                ProtoBufClientData.Portal outPortal = stageSpec.PortalList.Find(portal =>
                {
                    // The partner has the same ID but is a different instance.
                    return portal.ID == inPortal.ID && portal != inPortal;
                });

                if (outPortal == null)
                {
                    break;
                }

                // Base on (0, 1) - In . Out, In is target cell that including portal, so we must set to (1, 1)!
                row = outPortal.Row - 1;
                currentColumn = outPortal.Column;

                // Base on (0, 1) - Out . In, In is target cell that should continue portal influence, condition of loop checking is $i < stageSpec.Row
                skipPortalCheckingForNextTile = true;
            }

            // Stops when the path reaches a cell it already holds, so portals that lead back
            // cannot loop forever.
            if (dropline.Contains(pathInfo))
            {
                break;
            }

            dropline.Add(pathInfo);
        }

        return dropline;
    }

    public ProtoBufClientData.Portal FindPortal(int row, int column, ProtoBufClientData.Portal.Type portalType)
    {
        // Returns the portal with the exact cell and type in the current stage, or null if there
        // is none.
        ProtoBufClientData.Portal foundPortal = GameManager.Instance.CurrentStage.PortalList.Find(portal => { return portal.Row == row && portal.Column == column && portal.PortalType == portalType; });
        return foundPortal;
    }

    public ProtoBufClientData.Portal FindLinkinPortal(ProtoBufClientData.Portal portal)
    {
        // The partner is the portal in the current stage with the same ID and the opposite type,
        // or null if none matches.
        ProtoBufClientData.Portal.Type findTargetType = (portal.PortalType == ProtoBufClientData.Portal.Type.In ? ProtoBufClientData.Portal.Type.Out : ProtoBufClientData.Portal.Type.In);
        ProtoBufClientData.Portal foundPortal = GameManager.Instance.CurrentStage.PortalList.Find(p => p.ID == portal.ID && p.PortalType == findTargetType);

        return foundPortal;
    }


    /// <summary>
    /// Returns the first stored line that holds the cell, in Dictionary enumeration order. When
    /// lines overlap, the one returned is whichever is enumerated first.
    /// </summary>
    public List<RowColumn> FindDropLine(int row, int column)
    {
        var keyvalue = m_dropLines.GetEnumerator();
        while (keyvalue.MoveNext())
        {
            foreach (var element in keyvalue.Current.Value)
            {
                if (element.row == row)
                {
                    if (element.column == column)
                    {
                        return keyvalue.Current.Value;
                    }
                }
            }
        }

        return null;
    }

    public List<RowColumn> FindDropLineStartedFromTileSpawner(Tile spawner)
    {
        List<RowColumn> pathes = null;

        // Looks the spawner's cell up by key, so the result is null when no line starts there.
        m_dropLines.TryGetValue(GetPortalKey(spawner.m_row, spawner.m_column), out pathes);

        return pathes;
    }
}
