using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using BDConfigTepl;
using PlatformTools.ext;

public static class CommonMethod
{
    public static void SetupAccuracy(int? accuracy) => throw new NotImplementedException();
}

public static class Calculator
{
    public class ConverterTo2<T>
    {
        public T Value;
    }
}

/// <summary>
/// Таблица аналитических параметров с фильтрами и страницами.
/// </summary>
public class dt : Control
{
    public dt(AnalyticsParametersNode node) => throw new NotImplementedException();

    public void aly(int documentId) => throw new NotImplementedException();
    public void aly(string groupType) => throw new NotImplementedException();
    public void aly(bool locked) => throw new NotImplementedException();
    public void aly(DateTime from) => throw new NotImplementedException();
    public bool aly(BDConnectBase connection, bool value) => throw new NotImplementedException();
    public void alz(int resourceType) => throw new NotImplementedException();
    public void alz(DateTime to) => throw new NotImplementedException();
    public void ama(int toolId) => throw new NotImplementedException();
    public int amb() => throw new NotImplementedException();
    public void amb(int pageIndex) => throw new NotImplementedException();
    public int amc() => throw new NotImplementedException();
    public void amc(int pageSize) => throw new NotImplementedException();
    public int? amd() => throw new NotImplementedException();
    public void amd(int sortOrder) => throw new NotImplementedException();
    public DateTime bkq() => throw new NotImplementedException();
    public DateTime bkv() => throw new NotImplementedException();
    public bool bkr() => throw new NotImplementedException();
    public bool bkx() => throw new NotImplementedException();
    public void bld() => throw new NotImplementedException();
    public void ble() => throw new NotImplementedException();
    public void blh(bool value) => throw new NotImplementedException();
}
