/*
 * Pooled scroll list binding UIMailData entries to UIMailItem rows.
 */
using BPProtocol;

public class UIMailList : PooledScrollRect<UIMailData, UIMailItem>
{
    
}
