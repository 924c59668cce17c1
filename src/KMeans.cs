/*
 * Groups rows of numbers into a requested number of clusters with k-means. Classify copies the
 * rows and rescales each column to zero mean and unit spread. It then seeds centres by
 * distance-weighted random picks and alternates assigning rows by Manhattan distance with
 * recomputing centres. This stops when assignments stop changing, when a cluster would go empty,
 * or after ten passes per row. The per-row cluster numbers stay in a field, so GetClusteredData
 * and GetMeans must follow a Classify call that returned non-null, and both read the unscaled
 * input rows.
 */
using System;
using System.Linq;

namespace Taldanor
{
  /// <summary>
  /// クラスタリングクラス（K-Meansアルゴリズム）
  /// </summary>
  class KMeans
  {
    /// <summary>
    /// The array passed to the first constructor is stored as is, not copied; it stays unscaled and
    /// is read back by GetClusteredData and GetMeans.
    /// </summary>
    private double[][] rawData;
    /// <summary>
    /// Cluster number per row of rawData; every assignment committed here leaves each cluster with
    /// at least one row.
    /// </summary>
    private int[] clusterIndices;
    private int numClusters;

    /// <summary>
    /// クラスタリングクラス
    /// </summary>
    /// <param name="data">データ配列</param>
    public KMeans( double[][] data )
    {
      this.rawData = data;
    }

    /// <summary>
    /// Doubleデータのクラスタリングクラス
    /// </summary>
    /// <param name="data">データ配列</param>
    public KMeans( double[] data )
    {
      // Each single value becomes a one-column row, so the same clustering code handles both kinds
      // of input.
      this.rawData = new double[data.Length][];
      for ( int i = 0; i < data.Length; i++ )
      {
        this.rawData[i] = new double[] { data[i] };
      }
    }

    /// <summary>
    /// クラスタリングを行う
    /// </summary>
    /// <param name="numClusters">クラスタ数</param>
    /// <returns>クラスタインデックス配列</returns>
    public int[] Classify( int numClusters )
    {
      // Stored before the size check because InitMeans, UpdateClusterIndices and the Get methods
      // size their arrays from it.
      this.numClusters = numClusters;
      // Fewer rows than clusters cannot give every cluster a member, so the call fails with null.
      if ( this.rawData.Length < numClusters ) return null;

      // Clustering runs on a scaled copy so that columns with large units do not dominate the
      // distance.
      double[][] normData = Normalize( this.rawData );

      // Seed 0 makes the starting centres, and so the result, repeatable for the same input.
      double[][] means = InitMeans( normData, 0 );
      if ( means == null ) return null;
      this.clusterIndices = new int[normData.Length];

      // Caps the passes at ten per row, so 50 rows allow at most 500 assign-and-update rounds.
      int max = normData.Length * 10;
      int loop;
      for ( loop = 0; loop < max; loop++ )
      {
        // Stops when an assignment pass changes nothing or would leave a cluster empty; in that
        // case the means are not recomputed.
        if ( this.UpdateClusterIndices( normData, means ) == false )
        {
          break;
        }
        this.UpdateMeans( normData, means );
      }
      // Stopping on the first pass means no assignment was ever committed, so null is returned.
      // One example is every row being nearest the first centre, which matches the all-zero start.
      if ( loop == 0 ) return null;

      // The field itself is returned, so changes the caller makes to it also change what
      // GetClusteredData sees.
      return this.clusterIndices;
    }

    /// <summary>
    /// 正規化
    /// </summary>
    /// <param name="rawData">データ</param>
    /// <returns>正規化データ</returns>
    private static double[][] Normalize( double[][] rawData )
    {
      // Rows are copied first so scaling never writes into rawData; every row is expected to have
      // as many columns as the first, which sets how many columns are scaled.
      double[][] normData = new double[rawData.Length][];
      for ( int i = 0; i < rawData.Length; ++i )
      {
        normData[i] = new double[rawData[i].Length];
        rawData[i].CopyTo( normData[i], 0 );
      }

      // ばらつきを補正する
      for ( int j = 0; j < normData[0].Length; ++j )
      {
        // 平均値を求める
        double mean = 0.0;
        for ( int i = 0; i < normData.Length; i++ )
        {
          mean += normData[i][j];
        }
        mean /= normData.Length;

        // 分散を求める
        double stdDev = 0.0;
        for ( int i = 0; i < normData.Length; i++ )
        {
          stdDev += ( normData[i][j] - mean ) * ( normData[i][j] - mean );
        }
        // The standard deviation; a column whose values are all equal has none and becomes 0.
        stdDev = Math.Sqrt( stdDev / normData.Length );

        // 全データの平均値からのばらつきを補正する（データを正規化する）
        for ( int i = 0; i < normData.Length; i++ )
        {
          // Z-score: a column holding 2, 4, 6 has mean 4 and standard deviation about 1.633,
          // giving about -1.22, 0 and 1.22.
          normData[i][j] = stdDev == 0.0 ? 0.0 : ( normData[i][j] - mean ) / stdDev;
        }
      }

      return normData;
    }

    /// <summary>
    /// 初期化
    /// </summary>
    /// <param name="data">データ</param>
    /// <param name="randomSeed">乱数シード</param>
    /// <returns>初期化済み配列</returns>
    private double[][] InitMeans( double[][] data, int randomSeed )
    {
      // One centre per cluster, each as wide as a data row.
      double[][] means = new double[this.numClusters][];
      for ( int i = 0; i < this.numClusters; ++i )
      {
        means[i] = new double[data[0].Length];
      }

      var usedClusterIndex = new System.Collections.ObjectModel.Collection<int>();
      Random rand = new Random( randomSeed );
      // The first centre is a uniformly random row; its index is recorded so it is not picked
      // again.
      int firstClusterIndex = rand.Next( 0, data.Length );
      data[firstClusterIndex].CopyTo( means[0], 0 );
      usedClusterIndex.Add( firstClusterIndex );
      for ( int s = 1; s < this.numClusters; ++s )
      {
        double[] distances = new double[data.Length];
        for ( int i = 0; i < data.Length; ++i )
        {
          // Rows already used as centres keep weight 0. Every other row is weighted by the square
          // of its Manhattan distance to the nearest centre chosen so far, so distant rows are
          // more likely to seed the next cluster.
          if ( usedClusterIndex.Contains( i ) == false )
          {
            double[] dis = new double[s];
            for ( int j = 0; j < s; ++j )
            {
              dis[j] = this.GetManhattanDistance( data[i], means[j] );
            }
            int shortestDisIndex = GetSmallestIndex( dis );
            distances[i] = dis[shortestDisIndex] * dis[shortestDisIndex];
          }
        }

        double sumDis = 0.0;
        for ( int i = 0; i < distances.Length; ++i )
        {
          sumDis += distances[i];
        }

        // A zero total means every remaining row sits exactly on an existing centre, so no
        // distinct centre can be drawn and seeding fails.
        if ( sumDis == 0.0 ) return null;

        int selectIndex = -1;
        int distanceIndex = 0;
        // A random point on the cumulative weight line picks the row whose share covers it. With
        // weights 0, 4, 1, 3 (total 8) and fate 0.6, the running sums 0, 0.5 and 0.625 first reach
        // it at index 2.
        double fate = rand.NextDouble();
        double sumRatio = 0.0;
        // The walk wraps to index 0 and may pass over the rows twice, so a used row reached first
        // is skipped and a later unused row is taken instead.
        for ( int loop = 0; loop < data.Length * 2; ++loop )
        {
          sumRatio += distances[distanceIndex] / sumDis;
          if ( fate <= sumRatio && usedClusterIndex.Contains( distanceIndex ) == false )
          {
            selectIndex = distanceIndex;
            usedClusterIndex.Add( selectIndex );
            break;
          }
          ++distanceIndex;
          if ( 0 <= distanceIndex && distances.Length <= distanceIndex )
          {
            distanceIndex = 0;
          }
        }
        data[selectIndex].CopyTo( means[s], 0 );
      }

      return means;
    }

    /// <summary>
    /// クラスタインデックスを更新
    /// </summary>
    /// <param name="data">データ</param>
    /// <param name="means">配列</param>
    /// <returns>更新の有無</returns>
    private bool UpdateClusterIndices( double[][] data, double[][] means )
    {
      bool changed = false;
      // Assignments are worked out on a copy so that a rejected pass leaves the committed
      // assignment untouched.
      var newClusterIndices = new int[this.clusterIndices.Length];
      this.clusterIndices.CopyTo( newClusterIndices, 0 );

      double[] distances = new double[this.numClusters];

      for ( int data_index = 0; data_index < data.Length; ++data_index )
      {
        for ( int mean_index = 0; mean_index < this.numClusters; ++mean_index )
        {
          distances[mean_index] = this.GetManhattanDistance( data[data_index], means[mean_index] );
        }
        // Ties go to the lower cluster number, because GetSmallestIndex only moves on a strictly
        // smaller value.
        int smallestIndex = GetSmallestIndex( distances );

        if ( newClusterIndices[data_index] != smallestIndex )
        {
          newClusterIndices[data_index] = smallestIndex;
          changed = true;
        }
      }
      if ( !changed ) return false;

      // Counts members per candidate cluster; any empty cluster rejects the whole pass and ends
      // iteration, since its mean could not be computed.
      int[] clusterNum = new int[this.numClusters];
      for ( int i = 0; i < data.Length; ++i )
      {
        ++clusterNum[newClusterIndices[i]];
      }
      for ( int i = 0; i < clusterNum.Length; ++i )
      {
        if ( clusterNum[i] == 0 ) return false;
      }

      newClusterIndices.CopyTo( this.clusterIndices, 0 );
      return true;
    }

    /// <summary>
    /// 配列を更新
    /// </summary>
    /// <param name="data">データ</param>
    /// <param name="means">配列</param>
    private void UpdateMeans( double[][] data, double[][] means )
    {
      // These counts are nonzero because UpdateClusterIndices only commits assignments where every
      // cluster has a member, so the division below is defined.
      int[] clusterNum = new int[this.numClusters];
      for ( int data_index = 0; data_index < data.Length; ++data_index )
      {
        ++clusterNum[this.clusterIndices[data_index]];
      }

      // Means are rebuilt in place, which updates the array that Classify passes to the next
      // assignment pass.
      for ( int mean_index = 0; mean_index < means.Length; ++mean_index )
      {
        for ( int j = 0; j < means[mean_index].Length; ++j )
        {
          means[mean_index][j] = 0.0;
        }
      }
      for ( int data_index = 0; data_index < data.Length; ++data_index )
      {
        int clusterIndex = this.clusterIndices[data_index];
        for ( int j = 0; j < data[data_index].Length; j++ )
        {
          means[clusterIndex][j] += data[data_index][j];
        }
      }


      for ( int mean_index = 0; mean_index < means.Length; ++mean_index )
      {
        int cluster_num = clusterNum[mean_index];
        for ( int j = 0; j < means[mean_index].Length; ++j )
        {
          means[mean_index][j] /= cluster_num;
        }
      }
    }

    /// <summary>
    /// ユークリッド距離を取得
    /// </summary>
    /// <param name="tuple">タプル</param>
    /// <param name="vector">ベクトル</param>
    /// <returns>距離</returns>
    private static double GetEuclideanDistance( double[] tuple, double[] vector )
    {
      // Square root of the summed squared differences over the length of tuple; vector must be at
      // least as long.
      double distance = 0.0;
      for ( int index = 0; index < tuple.Length; ++index )
      {
        distance += Math.Pow( tuple[index] - vector[index], 2 );
      }
      return Math.Sqrt( distance );
    }

    /// <summary>
    /// マンハッタン距離を取得
    /// </summary>
    /// <param name="tuple">タプル</param>
    /// <param name="vector">ベクトル</param>
    /// <returns>距離</returns>
    private double GetManhattanDistance( double[] tuple, double[] vector )
    {
      // Sum of absolute per-column differences: (1, 2) and (4, 0) are 3 + 2 = 5 apart.
      double distance = 0.0;
      for ( int index = 0; index < tuple.Length; ++index )
      {
        distance += Math.Abs( tuple[index] - vector[index] );
      }
      return distance;
    }

    /// <summary>
    /// インデックスを取得
    /// </summary>
    /// <param name="array">配列</param>
    /// <returns>インデックス</returns>
    private static int GetSmallestIndex( double[] array )
    {
      // Returns the first position of the minimum, so 3, 1, 1 gives 1; the array must not be
      // empty.
      int index = 0;
      double smallestValue = array[index];
      for ( int i = 1; i < array.Length; i++ )
      {
        if ( array[i] < smallestValue )
        {
          smallestValue = array[i];
          index = i;
        }
      }
      return index;
    }

    /// <summary>
    /// グループ化されたデータを取得
    /// </summary>
    /// <param name="clusterIndex">クラスタインデックス</param>
    /// <returns>データ配列</returns>
    public double[][] GetClusteredData( int clusterIndex )
    {
      // Copies of the unscaled input rows whose committed cluster equals clusterIndex, in input
      // order; a cluster number with no rows yields an empty array.
      System.Collections.ObjectModel.Collection<double[]> result = new System.Collections.ObjectModel.Collection<double[]>();
      for ( int rawIndex = 0; rawIndex < rawData.Length; rawIndex++ )
      {
        if ( clusterIndices[rawIndex] == clusterIndex )
        {
          double[] entry = new double[rawData[rawIndex].Length];
          rawData[rawIndex].CopyTo( entry, 0 );
          result.Add( entry );
        }
      }

      return result.ToArray();
    }

    /// <summary>
    /// 平均値を取得
    /// </summary>
    /// <returns>クラスタごとの平均値配列</returns>
    public double[][] GetMeans()
    {
      // Averages are taken over rawData, so the centres come back in input units rather than in
      // the scaled space used while clustering.
      int dimensions = rawData[0].Length;
      double[][] result = new double[numClusters][];
      for ( int k = 0; k < result.Length; k++ )
      {
        result[k] = new double[dimensions];
      }

      int[] clusterNum = new int[numClusters];
      for ( int rawIndex = 0; rawIndex < rawData.Length; ++rawIndex )
      {
        int clusterIndex = this.clusterIndices[rawIndex];
        ++clusterNum[clusterIndex];
        for ( int j = 0; j < rawData[rawIndex].Length; j++ )
        {
          result[clusterIndex][j] += rawData[rawIndex][j];
        }
      }

      for ( int k = 0; k < result.Length; k++ )
      {
        int cnt = clusterNum[k];
        for ( int j = 0; j < result[k].Length; j++ )
        {
          // Each count is nonzero after a successful Classify, which never commits an empty
          // cluster.
          result[k][j] /= cnt;
        }
      }

      return result;
    }
  }
}
