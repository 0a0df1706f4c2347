/*
 * Wraps a level TextAsset and parses its JSON lazily. The first read of any property calls Load,
 * which parses the file once and sets isLoaded, so later reads return cached fields. The levelType
 * number selects one of three shapes, and only that shape's fields are filled; the other shapes'
 * tables stay null and their sizes zero. Each removed-wall table is a list of rows of flags. All
 * flags start false, and a flag turns true for each row and index pair listed in an
 * underscore-separated string.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ZaldaTix.RollyBalls {

  /// <summary>
  /// Represents the data parsed from a Level Json asset. Provides easily accessible and strongly
  /// typed data about the level.
  /// </summary>
  public class LevelData {

    /// <summary>
    /// Read only by Load. A null asset fails on the first property read, not in the constructor.
    /// </summary>
    private TextAsset levelFile = null;
    /// <summary>
    /// Set only after parsing succeeds. If parsing throws, the next property read tries again on
    /// partly filled fields.
    /// </summary>
    private bool isLoaded = false;

    /// <summary>
    /// These lowercase fields are public too. Reading them directly skips Load, so they keep their
    /// defaults until some property has been read.
    /// </summary>
    public Type levelType;
    public int numInnerRings;
    public int numStraightWalls;
    public List<List<bool>> removedCircleWalls;
    public List<List<bool>> removedStraightWalls;
    public int gridMiddleSize;
    public int gridOuterSize;
    public List<List<bool>> removedVerticalWalls;
    public List<List<bool>> removedHorizontalWalls;
    public int innerTriangleSize;
    public int numOuterTriangles;
    public List<List<bool>> removedLeftWalls;
    public List<List<bool>> removedRightWalls;
    public List<List<bool>> removedBottomWalls;

    public LevelData(TextAsset levelFile) {
      this.levelFile = levelFile;

      isLoaded = false;
    }

    /// <summary>
    /// Every property below follows the same pattern: load on first access, then return the cached
    /// field.
    /// </summary>
    public Type LevelType {
      get {
        if (!isLoaded) {
          Load();
        }
        return levelType;
      }
    }

    public int NumInnerRings {
      get {
        if (!isLoaded) {
          Load();
        }
        return numInnerRings;
      }
    }

    public int NumStraightWalls {
      get {
        if (!isLoaded) {
          Load();
        }
        return numStraightWalls;
      }
    }

    public List<List<bool>> RemovedCircleWalls {
      get {
        if (!isLoaded) {
          Load();
        }
        return removedCircleWalls;
      }
    }

    public List<List<bool>> RemovedStraightWalls {
      get {
        if (!isLoaded) {
          Load();
        }
        return removedStraightWalls;
      }
    }

    public int GridMiddleSize {
      get {
        if (!isLoaded) {
          Load();
        }
        return gridMiddleSize;
      }
    }

    public int GridOuterSize {
      get {
        if (!isLoaded) {
          Load();
        }
        return gridOuterSize;
      }
    }

    public List<List<bool>> RemovedVerticalWalls {
      get {
        if (!isLoaded) {
          Load();
        }
        return removedVerticalWalls;
      }
    }

    public List<List<bool>> RemovedHorizontalWalls {
      get {
        if (!isLoaded) {
          Load();
        }
        return removedHorizontalWalls;
      }
    }

    public int InnerTriangleSize {
      get {
        if (!isLoaded) {
          Load();
        }
        return innerTriangleSize;
      }
    }

    public int NumOuterTriangles {
      get {
        if (!isLoaded) {
          Load();
        }
        return numOuterTriangles;
      }
    }

    public List<List<bool>> RemovedLeftWalls {
      get {
        if (!isLoaded) {
          Load();
        }
        return removedLeftWalls;
      }
    }

    public List<List<bool>> RemovedRightWalls {
      get {
        if (!isLoaded) {
          Load();
        }
        return removedRightWalls;
      }
    }

    public List<List<bool>> RemovedBottomWalls {
      get {
        if (!isLoaded) {
          Load();
        }
        return removedBottomWalls;
      }
    }

    /// <summary>
    /// The guard keeps the file from being parsed twice even if Load is called again.
    /// </summary>
    private void Load() {
      if (isLoaded) {
        return;
      }

      ParseLevelFile(levelFile.text);
      isLoaded = true;
    }

    private void ParseLevelFile(string contents) {
      JSONNode json = JSON.Parse(contents);

      // The number maps by enum order: 0 is Circle, 1 is Square and 2 is Triangle. Any other value
      // matches no case, so every wall table stays null.
      levelType = (Type)json["levelType"].AsInt;

      switch (levelType) {
        case Type.Circle:
          ParseCircleJson(json);
          break;
        case Type.Square:
          ParseSquareJson(json);
          break;
        case Type.Triangle:
          ParseTriangleJson(json);
          break;
      }
    }

    /// <summary>
    /// Circle layout has numInnerRings + 2 rows of circle walls and numInnerRings + 1 rows of
    /// straight walls, each numStraightWalls wide. With 2 rings and 8 walls the tables are 4 by 8
    /// and 3 by 8.
    /// </summary>
    private void ParseCircleJson(JSONNode json) {
      removedCircleWalls = new List<List<bool>>();
      removedStraightWalls = new List<List<bool>>();

      numInnerRings = json["numInnerRings"].AsInt;
      numStraightWalls = json["numStraightWalls"].AsInt;

      for (int i = 0; i < numInnerRings + 2; ++i) {
        removedCircleWalls.Add(new List<bool>());

        for (int j = 0; j < numStraightWalls; ++j) {
          removedCircleWalls[i].Add(false);
        }
      }

      for (int i = 0; i < numInnerRings + 1; ++i) {
        removedStraightWalls.Add(new List<bool>());

        for (int j = 0; j < numStraightWalls; ++j) {
          removedStraightWalls[i].Add(false);
        }
      }

      // Each section string is a flat list of row and index pairs joined by underscores. For
      // example, "0_3_2_5" marks [0][3] and [2][5]. An empty string leaves all flags false.
      string rawRemovedCircleWallData = json["removedCircleSections"].Value;
      string rawRemovedStraightWallData = json["removedStraightSections"].Value;

      if (!string.IsNullOrEmpty(rawRemovedCircleWallData)) {
        string[] circleWallData = json["removedCircleSections"].Value.Split('_');

        // The loop steps by two. An odd number of parts throws IndexOutOfRangeException on the
        // last pair, a non-numeric part throws FormatException, and a pair outside the table
        // throws ArgumentOutOfRangeException. A repeated pair just sets the same flag again.
        for (int i = 0; i < circleWallData.Length; i += 2) {
          int circleWallRing = Convert.ToInt32(circleWallData[i + 0]);
          int circleWallIndex = Convert.ToInt32(circleWallData[i + 1]);

          removedCircleWalls[circleWallRing][circleWallIndex] = true;
        }
      }

      if (!string.IsNullOrEmpty(rawRemovedStraightWallData)) {
        string[] straightWallData = json["removedStraightSections"].Value.Split('_');

        for (int i = 0; i < straightWallData.Length; i += 2) {
          int straightWallRing = Convert.ToInt32(straightWallData[i + 0]);
          int straightWallIndex = Convert.ToInt32(straightWallData[i + 1]);

          removedStraightWalls[straightWallRing][straightWallIndex] = true;
        }
      }
    }

    /// <summary>
    /// Square layout: the side is gridMiddleSize plus gridOuterSize on each side, and both tables
    /// are one larger than that in each direction. A middle of 4 and an outer of 2 give a gridSize
    /// of 8 and two 9 by 9 tables.
    /// </summary>
    private void ParseSquareJson(JSONNode json) {
      removedVerticalWalls = new List<List<bool>>();
      removedHorizontalWalls = new List<List<bool>>();

      gridMiddleSize = json["gridMiddleSize"].AsInt;
      gridOuterSize = json["gridOuterSize"].AsInt;

      int gridSize = gridMiddleSize + gridOuterSize * 2;

      for (int i = 0; i < gridSize + 1; ++i) {
        removedHorizontalWalls.Add(new List<bool>());
        removedVerticalWalls.Add(new List<bool>());

        for (int j = 0; j < gridSize + 1; ++j) {
          removedVerticalWalls[i].Add(false);
          removedHorizontalWalls[i].Add(false);
        }
      }

      // These use the same pair format and fail in the same ways as the circle sections.
      string rawRemovedVerticalWallData = json["removedVertSections"].Value;
      string rawRemovedHorizontalWallData = json["removedHorSections"].Value;

      if (!string.IsNullOrEmpty(rawRemovedVerticalWallData)) {
        string[] verticalWallData = json["removedVertSections"].Value.Split('_');

        for (int i = 0; i < verticalWallData.Length; i += 2) {
          int verticalWallRow = Convert.ToInt32(verticalWallData[i + 0]);
          int verticalWallCol = Convert.ToInt32(verticalWallData[i + 1]);

          removedVerticalWalls[verticalWallRow][verticalWallCol] = true;
        }
      }

      if (!string.IsNullOrEmpty(rawRemovedHorizontalWallData)) {
        string[] horizontalWallData = json["removedHorSections"].Value.Split('_');

        for (int i = 0; i < horizontalWallData.Length; i += 2) {
          int horizontalWallRow = Convert.ToInt32(horizontalWallData[i + 0]);
          int horizontalWallCol = Convert.ToInt32(horizontalWallData[i + 1]);

          removedHorizontalWalls[horizontalWallRow][horizontalWallCol] = true;
        }
      }
    }

    /// <summary>
    /// Triangle layout: gridSize is innerTriangleSize plus three per outer triangle, and all three
    /// tables are gridSize by gridSize. An inner size of 3 with 1 outer triangle gives 6 by 6.
    /// </summary>
    private void ParseTriangleJson(JSONNode json) {
      removedLeftWalls = new List<List<bool>>();
      removedRightWalls = new List<List<bool>>();
      removedBottomWalls = new List<List<bool>>();

      innerTriangleSize = json["innerTriangleSize"].AsInt;
      numOuterTriangles = json["numOuterTriangles"].AsInt;

      int gridSize = innerTriangleSize + numOuterTriangles * 3;

      for (int i = 0; i < gridSize; ++i) {
        removedLeftWalls.Add(new List<bool>());
        removedRightWalls.Add(new List<bool>());
        removedBottomWalls.Add(new List<bool>());

        for (int j = 0; j < gridSize; ++j) {
          removedLeftWalls[i].Add(false);
          removedRightWalls[i].Add(false);
          removedBottomWalls[i].Add(false);
        }
      }

      // These use the same pair format as the other shapes, and each string marks only its own
      // wall direction.
      string rawRemovedLeftWallData = json["removedLeftWalls"].Value;
      string rawRemovedRightWallData = json["removedRightWalls"].Value;
      string rawRemovedBottomWallData = json["removedBottomWalls"].Value;

      if (!string.IsNullOrEmpty(rawRemovedLeftWallData)) {
        string[] leftWallData = rawRemovedLeftWallData.Split('_');

        for (int i = 0; i < leftWallData.Length; i += 2) {
          int leftWallRow = Convert.ToInt32(leftWallData[i + 0]);
          int leftWallCol = Convert.ToInt32(leftWallData[i + 1]);

          removedLeftWalls[leftWallRow][leftWallCol] = true;
        }
      }

      if (!string.IsNullOrEmpty(rawRemovedRightWallData)) {
        string[] rightWallData = rawRemovedRightWallData.Split('_');

        for (int i = 0; i < rightWallData.Length; i += 2) {
          int rightWallRow = Convert.ToInt32(rightWallData[i + 0]);
          int rightWallCol = Convert.ToInt32(rightWallData[i + 1]);

          removedRightWalls[rightWallRow][rightWallCol] = true;
        }
      }

      if (!string.IsNullOrEmpty(rawRemovedBottomWallData)) {
        string[] bottomWallData = rawRemovedBottomWallData.Split('_');

        for (int i = 0; i < bottomWallData.Length; i += 2) {
          int bottomWallRow = Convert.ToInt32(bottomWallData[i + 0]);
          int bottomWallCol = Convert.ToInt32(bottomWallData[i + 1]);

          removedBottomWalls[bottomWallRow][bottomWallCol] = true;
        }
      }
    }

    /// <summary>
    /// Member order matters because ParseLevelFile casts the stored integer straight to this enum.
    /// </summary>
    public enum Type {
      Circle,
      Square,
      Triangle
    }

  }
}
