/*
 * Pooled scroll list binding UIMedalRankData entries to UIMedalRankItem rows.
 */
using BPProtocol;

public class UIMedalRankList : PooledScrollRect<UIMedalRankData, UIMedalRankItem> { }
